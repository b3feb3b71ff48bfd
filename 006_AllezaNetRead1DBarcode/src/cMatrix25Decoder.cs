/*
 * Decodes a Matrix 2 of 5 module string. Seven modules are cut from the front and six from the
 * back, and EncodeNW turns runs into wide or narrow letters. Each group of five elements, taken
 * six apart to pass over the gap, is looked up as one digit.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CMatrix25Decoder
    {
        public string Decode(string strBCData)
        {
	        string strRes = "";

	        string strTmpBin = ExString.SubstringEx(ExString.SubstringEx(strBCData, 0, strBCData.Length - 6), 7);

	        string strBCBin = EncodeNW(strTmpBin);

			for (int i = 0; i < strBCBin.Length; i += 6)
			{
				// A short last group decodes as '?'.
				strRes = strRes + parsePattern(ExString.SubstringEx(strBCBin, i, 5));
			}

	        return strRes;
        }

        public string EncodeNW(string strBCBin)
        {
	        // Doubled runs are replaced first so a wide run stays one letter.
	        strBCBin = strBCBin.Replace("11", "W");
	        strBCBin = strBCBin.Replace("1", "N");
	        strBCBin = strBCBin.Replace("00", "w");
	        strBCBin = strBCBin.Replace("0", "n");

	        return strBCBin;
        }

        public string parsePattern(string pattern)
        {
	        string retVal;

	        // Lower-casing lets the pattern match whether its wide elements are bars or spaces.
	        // For example, "WnNnW" becomes "wnnnw", digit 1.
	        pattern = pattern.ToLower();

	        if (pattern == "wnnnw")
	        {
		        retVal = "1";
	        }
	        else if (pattern == "nwnnw")
	        {
		        retVal = "2";
	        }
	        else if (pattern == "wwnnn")
	        {
		        retVal = "3";
	        }
	        else if (pattern == "nnwnw")
	        {
		        retVal = "4";
	        }
	        else if (pattern == "wnwnn")
	        {
		        retVal = "5";
	        }
	        else if (pattern == "nwwnn")
	        {
		        retVal = "6";
	        }
	        else if (pattern == "nnnww")
	        {
		        retVal = "7";
	        }
	        else if (pattern == "wnnwn")
	        {
		        retVal = "8";
	        }
	        else if (pattern == "nwnwn")
	        {
		        retVal = "9";
	        }
	        else if (pattern == "nnwwn")
	        {
		        retVal = "0";
	        }
	        else
	        {
		        retVal = "?";
	        }

	        return retVal;
        }

    }
}
