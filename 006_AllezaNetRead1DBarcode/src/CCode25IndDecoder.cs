/*
 * Decodes an Industrial 2 of 5 row: Decode drops the first 8 and last 7 characters, EncodeNW turns
 * the rest into a string of wide and narrow bars, and parsePattern maps each group of five bars to
 * a digit, giving "?" for any group that matches no entry.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CCode25IndDecoder
    {
        public string Decode(string strBCData)
        {
            string strResult = "";
            string pattern = EncodeNW(strBCData.SubstringEx(0,strBCData.Length - 7).SubstringEx(8));
            for (int i = 0; i < pattern.Length; i+=5)
            {
                strResult = strResult + parsePattern(pattern.SubstringEx(i, 5));
            }
            return strResult;
        }

        public string EncodeNW(string strBCBin)
        {
            // "11" must be replaced before "1" so a two-module bar becomes one W, and spaces are
            // dropped last; for example "1101010110" becomes "WNNW".
            strBCBin = strBCBin.Replace("11", "W");
            strBCBin = strBCBin.Replace("1", "N");
            strBCBin = strBCBin.Replace("0", "");
            return strBCBin;
        }

        public string parsePattern(string pattern)
        {
            // Lowercasing lets the upper-case letters from EncodeNW match this table.
            pattern = pattern.ToLower();
            if (pattern == "wnnnw")
                return "1";
            else if (pattern == "nwnnw")
                return "2";
            else if (pattern == "wwnnn")
                return "3";
            else if (pattern == "nnwnw")
                return "4";
            else if (pattern == "wnwnn")
                return "5";
            else if (pattern == "nwwnn")
                return "6";
            else if (pattern == "nnnww")
                return "7";
            else if (pattern == "wnnwn")
                return "8";
            else if (pattern == "nwnwn")
                return "9";
            else if (pattern == "nnwwn")
                return "0";
            else
                return "?";
        }

    }
}
