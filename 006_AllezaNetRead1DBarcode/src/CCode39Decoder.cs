/*
 * Decodes a Code 39 module string into text. EncodeNW reduces each run to one letter: 'W' or 'N'
 * for bars, 'w' or 'n' for spaces. Decode reads groups of nine elements ten apart, so the gap
 * element between characters is passed over. parsePattern looks each group up and gives '?' when
 * none matches.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CCode39Decoder
    {
        public string Decode(string strBCData)
        {
	        string strRes = "";
	        string strBCBin = EncodeNW(strBCData);

			// Starting at 10 and ending 10 short leaves out the start and stop characters. Four
			// characters make 39 elements, so i takes 10 and 20 and two characters come out.
			for (int i = 10; i < strBCBin.Length - 10; i += 10)
			{
				// SubstringEx clamps at the end, so a final group cut short has fewer than nine
				// letters and decodes as '?'.
				strRes = strRes + parsePattern(ExString.SubstringEx(strBCBin, i, 9));
			}

	        return strRes;
        }

        public string EncodeNW(string strBCBin)
        {
	        // Doubled runs are replaced before single ones so a wide bar stays one 'W': "1101011"
	        // becomes "WnNnW". Runs are expected to be one or two modules wide, since "111"
	        // becomes two letters, "WN".
	        strBCBin = strBCBin.Replace("11", "W");
	        strBCBin = strBCBin.Replace("1", "N");
	        strBCBin = strBCBin.Replace("00", "w");
	        strBCBin = strBCBin.Replace("0", "n");

	        return strBCBin;
        }

        public string parsePattern(string pattern)
        {
	        string retVal;
	        // Elements in a group alternate bar, space, bar, so position already tells them apart.
	        // Lower-casing lets one table match both.
	        pattern = pattern.ToLower();

	        if (pattern == "wnnwnnnnw")
	        {
		        retVal = "1";
	        }
	        else if (pattern == "nnwwnnnnw")
	        {
		        retVal = "2";
	        }
	        else if (pattern == "wnwwnnnnn")
	        {
		        retVal = "3";
	        }
	        else if (pattern == "nnnwwnnnw")
	        {
		        retVal = "4";
	        }
	        else if (pattern == "wnnwwnnnn")
	        {
		        retVal = "5";
	        }
	        else if (pattern == "nnwwwnnnn")
	        {
		        retVal = "6";
	        }
	        else if (pattern == "nnnwnnwnw")
	        {
		        retVal = "7";
	        }
	        else if (pattern == "wnnwnnwnn")
	        {
		        retVal = "8";
	        }
	        else if (pattern == "nnwwnnwnn")
	        {
		        retVal = "9";
	        }
	        else if (pattern == "nnnwwnwnn")
	        {
		        retVal = "0";
	        }
	        else if (pattern == "wnnnnwnnw")
	        {
		        retVal = "A";
	        }
	        else if (pattern == "nnwnnwnnw")
	        {
		        retVal = "B";
	        }
	        else if (pattern == "wnwnnwnnn")
	        {
		        retVal = "C";
	        }
	        else if (pattern == "nnnnwwnnw")
	        {
		        retVal = "D";
	        }
	        else if (pattern == "wnnnwwnnn")
	        {
		        retVal = "E";
	        }
	        else if (pattern == "nnwnwwnnn")
	        {
		        retVal = "F";
	        }
	        else if (pattern == "nnnnnwwnw")
	        {
		        retVal = "G";
	        }
	        else if (pattern == "wnnnnwwnn")
	        {
		        retVal = "H";
	        }
	        else if (pattern == "nnwnnwwnn")
	        {
		        retVal = "I";
	        }
	        else if (pattern == "nnnnwwwnn")
	        {
		        retVal = "J";
	        }
	        else if (pattern == "wnnnnnnww")
	        {
		        retVal = "K";
	        }
	        else if (pattern == "nnwnnnnww")
	        {
		        retVal = "L";
	        }
	        else if (pattern == "wnwnnnnwn")
	        {
		        retVal = "M";
	        }
	        else if (pattern == "nnnnwnnww")
	        {
		        retVal = "N";
	        }
	        else if (pattern == "wnnnwnnwn")
	        {
		        retVal = "O";
	        }
	        else if (pattern == "nnwnwnnwn")
	        {
		        retVal = "P";
	        }
	        else if (pattern == "nnnnnnwww")
	        {
		        retVal = "Q";
	        }
	        else if (pattern == "wnnnnnwwn")
	        {
		        retVal = "R";
	        }
	        else if (pattern == "nnwnnnwwn")
	        {
		        retVal = "S";
	        }
	        else if (pattern == "nnnnwnwwn")
	        {
		        retVal = "T";
	        }
	        else if (pattern == "wwnnnnnnw")
	        {
		        retVal = "U";
	        }
	        else if (pattern == "nwwnnnnnw")
	        {
		        retVal = "V";
	        }
	        else if (pattern == "wwwnnnnnn")
	        {
		        retVal = "W";
	        }
	        else if (pattern == "nwnnwnnnw")
	        {
		        retVal = "X";
	        }
	        else if (pattern == "wwnnwnnnn")
	        {
		        retVal = "Y";
	        }
	        else if (pattern == "nwwnwnnnn")
	        {
		        retVal = "Z";
	        }
	        else if (pattern == "nwnnnnwnw")
	        {
		        retVal = "-";
	        }
	        else if (pattern == "wwnnnnwnn")
	        {
		        retVal = ".";
	        }
	        else if (pattern == "nwwnnnwnn")
	        {
		        retVal = " ";
	        }
	        else if (pattern == "nwnnwnwnn")
	        {
		        // '*' appears only when it is found away from the two ends, because those groups
		        // are skipped.
		        retVal = "*";
	        }
	        else if (pattern == "nwnwnwnnn")
	        {
		        retVal = "$";
	        }
	        else if (pattern == "nwnwnnnwn")
	        {
		        retVal = "/";
	        }
	        else if (pattern == "nwnnnwnwn")
	        {
		        retVal = "+";
	        }
	        else if (pattern == "nnnwnwnwn")
	        {
		        retVal = "%";
	        }
	        else
	        {
		        // Any unmatched group gives '?', so a misread keeps its place in the text.
		        retVal = "?";
	        }

	        return retVal;
        }
    }
}
