/*
 * Decodes a UPC-E module string. Decode reads six digits with parsePattern, which records in
 * strParity whether each matched the first or second pattern column. It then finds that
 * six-character parity string in a two-row table: the row gives the leading digit and the column
 * gives the trailing one.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CUpceDecoder
    {
        public struct CodeTable
        {
	        public string ModeA;
	        public string ModeB;
	        public string Res;
        }

        public string strType = "";
        string strParity = "";
        CodeTable[] CodeTable10 = new CodeTable[10];
        int iIndex;

        public string Decode(string strBCData)
        {
	        string str1 = "";
	        string strRes = "";

	        string[,] sParityPattern = {{"111000", "110100", "110010", "110001", "101100", 
		        "100110", "100011", "101010", "101001", "100101"}, {"000111", "001011", 
		        "001101", "001110", "010011", "011001", "011100", "010101", "010110", 
		        "011010"}};
	        int i;
	        strType = "Unknown UPC-E";
	        str1 = "";
	        strRes = "";
	        strParity = "";

	        // For a 51-module line the bound is 42, so i runs from 3 to 38 and six digits are
	        // read. This skips the three-module start and the end guard.
	        for (i = 3; i < strBCData.Length - 9; i += 7) 
	        {
		        strRes = strRes + parsePattern(ExString.SubstringEx(strBCData, i, 7));
	        }
	        // strParity gets one character per digit, so only a six-digit read can equal a table
	        // entry. Otherwise the result is empty even though strType says UPC-E.
	        if (strRes.IndexOf('?') == (-1) && strRes.Length > 3) 
	        {
		        strType = "UPC-E";
		        for (i = 0; i < 2; i++) 
		        {
			        for (int j = 0; j < 10; j++) 
			        {
				        if (sParityPattern[i, j] == strParity) 
				        {
					        // Parity "111000" is row 0, column 0, so digits 123456 give
					        // "01234560".
					        str1 = i + strRes + j;
					        return str1;
				        }
			        }
		        }
	        }

	        return str1;
        }

        public string EncodeNW(string strBCBin)
        {
	        return strBCBin;
        }

        public string parsePattern(string pattern)
        {
	        string strRes = "";
	        int i, j;

	        // The table is rebuilt on every call. The reset keeps SetValue inside the ten slots.
	        iIndex = 0;
	        SetValue("0001101", "0100111", "0");
	        SetValue("0011001", "0110011", "1");
	        SetValue("0010011", "0011011", "2");
	        SetValue("0111101", "0100001", "3");
	        SetValue("0100011", "0011101", "4");
	        SetValue("0110001", "0111001", "5");
	        SetValue("0101111", "0000101", "6");
	        SetValue("0111011", "0010001", "7");
	        SetValue("0110111", "0001001", "8");
	        SetValue("0001011", "0010111", "9");
	        
            for (i = 0; i < 2; i++) 
	        {
		        for (j = 0; j < 10; j++) 
		        {
			        string str1 = "";
			        switch (i) 
			        {
				        case 0:
					        str1 = CodeTable10[j].ModeA;
					        break;
				        case 1:
					        str1 = CodeTable10[j].ModeB;
					        break;
			        }
			        if (str1 == pattern) 
			        {
				        strRes = CodeTable10[j].Res;
                        // Appends 0 for the first column and 1 for the second.
                        strParity = strParity + i.ToString();
				        break;
			        }
		        }
		        if (strRes != "")
			        break;
	        }
	        if (strRes == "") 
			        strRes = "?";

	        return strRes;
        }

        private void SetValue(string ModeA, string ModeB, string Res)
        {
	        CodeTable10[iIndex].ModeA = ModeA;
	        CodeTable10[iIndex].ModeB = ModeB;
	        CodeTable10[iIndex].Res = Res;
	        iIndex += 1;
        }
    }
}
