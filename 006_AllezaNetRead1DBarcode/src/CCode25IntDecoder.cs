/*
 * Decodes an Interleaved 2 of 5 module string. The four modules at each end are cut off, and
 * EncodeNW turns runs into wide or narrow elements, with bars upper-case and spaces lower-case.
 * Each group of ten elements gives two digits, one from its five bars and one from its five
 * spaces.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CCode25IntDecoder
    {
        public string Decode(string strBCData)
        {
	        string strRes = "";

	        //Remove start,end char

	        string strTmpBin = ExString.SubstringEx(ExString.SubstringEx(strBCData, 0, strBCData.Length - 4), 4);

	        string strBCBin = EncodeNW(strTmpBin);
	        // A short final group yields a shorter pattern, which decodes as '?'.
	        for (int i = 0; i < strBCBin.Length; i += 10) 
	        {
		        string strBars = "";
		        string strSpaces = "";

		        // Even positions are bars and odd positions are spaces, so "WnNwNnNnWw" splits
		        // into "WNNNW" for 1 and "nwnnw" for 2.
		        for (int j = 0; j < 10; j += 2) 
		        {
			        strBars = strBars + ExString.SubstringEx(strBCBin, i + j, 1);
		        }

		        strRes = strRes + parsePattern(strBars);

		        for (int j = 1; j < 10; j += 2) 
		        {
			        strSpaces = strSpaces + ExString.SubstringEx(strBCBin, i + j, 1);
		        }
		        strRes = strRes + parsePattern(strSpaces);
	        }
	        return strRes;
        }

        public string EncodeNW(string strBCBin)
        {
	        strBCBin = strBCBin.Replace("11", "W");
	        strBCBin = strBCBin.Replace("1", "N");
	        strBCBin = strBCBin.Replace("00", "w");
	        strBCBin = strBCBin.Replace("0", "n");

	        return strBCBin;
        }

        public string parsePattern(string pattern)
        {
	        // Lower-casing lets bar groups and space groups share one table.
	        pattern = pattern.ToLower();

	        if (pattern == "wnnnw")
	        {
		        return "1";
	        }
	        else if (pattern == "nwnnw")
	        {
		        return "2";
	        }
	        else if (pattern == "wwnnn")
	        {
		        return "3";
	        }
	        else if (pattern == "nnwnw")
	        {
		        return "4";
	        }
	        else if (pattern == "wnwnn")
	        {
		        return "5";
	        }
	        else if (pattern == "nwwnn")
	        {
		        return "6";
	        }
	        else if (pattern == "nnnww")
	        {
		        return "7";
	        }
	        else if (pattern == "wnnwn")
	        {
		        return "8";
	        }
	        else if (pattern == "nwnwn")
	        {
		        return "9";
	        }
	        else if (pattern == "nnwwn")
	        {
		        return "0";
	        }
	        else
	        {
		        return "?";
	        }
        }
    }
}
