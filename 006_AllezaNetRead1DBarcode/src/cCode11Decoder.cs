/*
 * Decodes a Code 11 module string. EncodeNW turns each run into '1' if it is two modules wide or
 * '0' if it is one. Decode reads five-element characters in steps of six, passing over the gap
 * element and the start and stop characters at each end.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CCode11Decoder
    {
        public string Decode(string strBCData)
        {
	        string strRes = "";

	        string strBCBin = EncodeNW(strBCData);

			// A line of four characters has 23 elements, so i takes 6 and 12.
			for (int i = 6; i < strBCBin.Length - 6; i += 6)
			{
				strRes = strRes + parsePattern(ExString.SubstringEx(strBCBin, i, 5));
			}

	        return strRes;
        }

        public string EncodeNW(string strBCBin)
        {
	        // Doubled runs go first, so "11" stays a single wide element rather than two narrow
	        // ones.
	        strBCBin = strBCBin.Replace("11", "w");
	        strBCBin = strBCBin.Replace("1", "n");

	        strBCBin = strBCBin.Replace("00", "w");
	        strBCBin = strBCBin.Replace("0", "n");

	        strBCBin = strBCBin.Replace("w", "1");
	        strBCBin = strBCBin.Replace("n", "0");

	        return strBCBin;
        }

        public string parsePattern(string pattern)
        {
	        if (pattern == "10001")
	        {
		        return "1";
	        }
	        else if (pattern == "01001")
	        {
		        return "2";
	        }
	        else if (pattern == "11000")
	        {
		        return "3";
	        }
	        else if (pattern == "00101")
	        {
		        return "4";
	        }
	        else if (pattern == "10100")
	        {
		        return "5";
	        }
	        else if (pattern == "01100")
	        {
		        return "6";
	        }
	        else if (pattern == "00011")
	        {
		        return "7";
	        }
	        else if (pattern == "10010")
	        {
		        return "8";
	        }
	        else if (pattern == "10000")
	        {
		        return "9";
	        }
	        else if (pattern == "00001")
	        {
		        return "0";
	        }
	        else if (pattern == "00100")
	        {
		        return "-";
	        }
	        else
	        {
		        // An unmatched group gives '?', keeping its place in the result.
		        return "?";
	        }
        }

    }
}
