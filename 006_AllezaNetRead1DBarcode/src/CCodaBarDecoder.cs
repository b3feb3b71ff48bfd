/*
 * Decodes a Codabar module string. EncodeNW reduces every bar or space run to one element, '1'
 * when it spans two modules and '0' for one. Decode then reads the result in 8-element steps,
 * looking up each 7-element character in parsePattern and passing over the gap element after it.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CCodaBarDecoder
    {
        public string Decode(string strBCData)
        {
	        string strRes = "";

	        string strBCBin = EncodeNW(strBCData);

			// Starting at 8 and stopping 8 short skips the start and stop characters. A
			// four-character line of 31 elements decodes i = 8 and i = 16.
			for (int i = 8; i < strBCBin.Length - 8; i += 8)
			{
				strRes = strRes + parsePattern(ExString.SubstringEx(strBCBin, i, 7));
			}

	        return strRes;
        }

        public string EncodeNW(string strBCBin)
        {
	        // "11" must be replaced before "1", or each wide bar would become two narrow ones. For
	        // example, "1101001" becomes "10010".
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
	        if (pattern == "0000110")
	        {
		        return "1";
	        }
	        else if (pattern == "0001001")
	        {
		        return "2";
	        }
	        else if (pattern == "1100000")
	        {
		        return "3";
	        }
	        else if (pattern == "0010010")
	        {
		        return "4";
	        }
	        else if (pattern == "1000010")
	        {
		        return "5";
	        }
	        else if (pattern == "0100001")
	        {
		        return "6";
	        }
	        else if (pattern == "0100100")
	        {
		        return "7";
	        }
	        else if (pattern == "0110000")
	        {
		        return "8";
	        }
	        else if (pattern == "1001000")
	        {
		        return "9";
	        }
	        else if (pattern == "0000011")
	        {
		        return "0";
	        }
	        else if (pattern == "0011010")
	        {
		        return "A";
	        }
	        else if (pattern == "0101001")
	        {
		        return "B";
	        }
	        else if (pattern == "0001011")
	        {
		        return "C";
	        }
	        else if (pattern == "0001110")
	        {
		        return "D";
	        }
	        else if (pattern == "0001100")
	        {
		        return "-";	
	        }
	        else if (pattern == "0011000")
	        {
		        return "$";
	        }
	        else if (pattern == "1000101")
	        {
		        return ":";
	        }
	        else if (pattern == "1010001")
	        {
		        return "/";
	        }
	        else if (pattern == "1010100")
	        {
		        return ".";
	        }
	        else if (pattern == "0010101")
	        {
		        return "+";
	        }
	        else
	        {
		        // An unknown pattern gives '?', which stays in the decoded text at that
		        // character's place.
		        return "?";
	        }
        }
    }
}
