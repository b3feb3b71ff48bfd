/*
 * Decodes EAN-13, UPC-A and EAN-8 module strings. Decode splits the string around its centre and
 * reads the left digits with parsePattern in mode 0. That mode also records in the strParity field
 * whether each digit matched the first or second left-hand column. Decode then uses the parity
 * string to choose the type and leading digit before reading the right digits in mode 1. strType
 * is left for the caller to read.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CEanUpcaDecoder
    {
        public struct CodeTable
        {
	        public string ModeA;
	        public string ModeB;
	        public string ModeC;
	        public string Res;
        }

        /// <summary>
        /// Result type of the last Decode. It stays "Unknown EAN/UPC-A" when no parity row fits.
        /// </summary>
        public string strType = "";
        string strParity = "";
        CodeTable[] CodeTable10 = new CodeTable[10];
        int iIndex;

        public string Decode(string strBCData)
        {
	        string str1 = "";
	        string strRes = "";

	        // For a 95-module EAN-13 line this takes modules 0 to 44: the guard and six digits. A
	        // 67-module EAN-8 line gives 31 modules, the guard and four digits.
	        string strData = ExString.SubstringEx(strBCData, 0, strBCData.Length/2 - 2);

	        // The right half starts three past the middle, after the centre modules: module 50 of
	        // 95, or 36 of 67.
	        string strRightHalf = ExString.SubstringEx(strBCData, strBCData.Length/2 + 3);

	        string[] sParityPattern = {"000000", "001011", "001101", "001110", 
		        "010011", "011001", "011100", "010101", "010110", "011010"};
	        int i, j, k;
	
	        strType = "Unknown EAN/UPC-A";
	        str1 = "";
	        strRes = "";
	        // Must be cleared before the left digits are read, because parsePattern appends to it.
	        strParity = "";
	        for (i = 3; i < strData.Length; i += 7)
	        {
		        strRes = strRes + parsePattern(ExString.SubstringEx(strData, i, 7), 0);
	        }
	        // Only the left digits are checked for '?'. A failed right digit appears as '?' in the
	        // result.
	        if (strRes.IndexOf('?') == (-1) && strRes.Length > 3)
	        {
		        for (j = 0; j < 10; j++)
		        {
			        // Compares only as many parity characters as digits were read. So four EAN-8
			        // digits with parity "0000" match row 0 by prefix.
			        if (ExString.SubstringEx(sParityPattern[j], 0, strParity.Length) == strParity)
			        {
				        if (j == 0 && strRes.Length == 6)
				        {
					        strType = "UPC-A";
				        }
				        else if (j != 0 && strRes.Length == 6)
				        {
					        strType = "EAN 13";
				        }
				        else if (strRes.Length == 4)
				        {
					        strType = "EAN 8";
				        }
				        else
				        {
					        strType = "Unknown EAN/UPC-A";
				        }
				        // The first result digit is the parity index j. For UPC-A it is the
				        // leading 0. EAN-8 has no parity digit.
				        str1 = (strType == "EAN 8" ? "" : j.ToString()) + strRes;
				        for (k = 0; k < strRightHalf.Length - 3; k += 7)
					        str1 = str1 + parsePattern(ExString.SubstringEx(strRightHalf, k, 7), 1);
				        break;
			        }
		        }
	        }
	        return str1;
        }

        public string EncodeNW(string  strBCBin)
        {
	        return strBCBin;
        }

        public string parsePattern(string pattern, int nMode)
        {
	        string strRes = "";

	        // The table is rebuilt on every call. Resetting iIndex keeps SetValue inside the ten
	        // slots.
	        iIndex = 0;
	        SetValue("0001101", "0100111", "1110010", "0");
	        SetValue("0011001", "0110011", "1100110", "1");
	        SetValue("0010011", "0011011", "1101100", "2");
	        SetValue("0111101", "0100001", "1000010", "3");
	        SetValue("0100011", "0011101", "1011100", "4");
	        SetValue("0110001", "0111001", "1001110", "5");
	        SetValue("0101111", "0000101", "1010000", "6");
	        SetValue("0111011", "0010001", "1000100", "7");
	        SetValue("0110111", "0001001", "1001000", "8");
	        SetValue("0001011", "0010111", "1110100", "9");

	        int i, j;
	        string str1;

	        if (nMode == 0)
	        {
		        for (i = 0; i < 2; i++)
		        {
			        for (j = 0; j < 10; j++)
			        {
				        str1 = "";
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
					        // Appends 0 when the first column matched and 1 when the second did.
					        strParity = strParity + i;
					        break;
				        }
			        }
			        if (strRes != "")
				        break;
		        }
	        }
	        else
	        {
		        for (i = 0; i < 10; i++)
		        {
			        string str2 = CodeTable10[i].ModeC;
			        if (str2 == pattern)
			        {
				        strRes = CodeTable10[i].Res;
				        break;
			        }
		        }
	        }
            if (strRes == "")
                strRes = "?";

	        return strRes;
        }

        private void SetValue(string ModeA, string ModeB, string ModeC, string Res)
        {
	        CodeTable10[iIndex].ModeA = ModeA;
	        CodeTable10[iIndex].ModeB = ModeB;
	        CodeTable10[iIndex].ModeC = ModeC;
	        CodeTable10[iIndex].Res = Res;
	        iIndex += 1;
        }
    }
}
