/*
 * Decodes a Code 128 module string symbol by symbol. Each symbol is eleven modules, compared
 * directly with the table that InitValue fills, so EncodeNW passes its input through unchanged.
 * Decode picks the starting column from the first symbol and switches columns when a code-change
 * symbol appears. For every other symbol it asks parsePattern for the character in the current
 * column. The table must be filled once before the first Decode.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CCode128Decoder
    {
        /// <summary>
        /// One table row: the eleven-module pattern (1 for a bar module, 0 for a space module) and
        /// the text it stands for in code sets A, B and C.
        /// </summary>
        struct CodeTable
        {
	        public string Code;
	        public string ModeA;
	        public string ModeB;
	        public string ModeC;
        }

        /// <summary>
        /// Holds the 99 rows written in order by SetValue. Index is the next free slot.
        /// </summary>
        CodeTable[] CodeTable2 = new CodeTable[99];
        int Index;

        /// <summary>
        /// Call this once per instance. A second call starts at Index 99, and SetValue throws when
        /// it writes past the array.
        /// </summary>
        public void InitValue()
        {
            SetValue("11011001100", " ",      " ",       "00");
			SetValue("11001101100", "!",      "!",       "01");
			SetValue("11001100110", "\"",     "\"",      "02");
			SetValue("10010011000", "#",      "#",       "03");
			SetValue("10010001100", "$",      "$",       "04");
			SetValue("10001001100", "%",      "%",       "05");
			SetValue("10011001000", "&",      "&",       "06");
			SetValue("10011000100", "'",      "'",       "07");
			SetValue("10001100100", "(",      "(",       "08");
			SetValue("11001001000", ")",      ")",       "09");
			SetValue("11001000100", "*",      "*",       "10");
			SetValue("11000100100", "+",      "+",       "11");
			SetValue("10110011100", ",",      ",",       "12");
			SetValue("10011011100", "-",      "-",       "13");
			SetValue("10011001110", ".",      ".",       "14");
			SetValue("10111001100", "/",      "/",       "15");
			SetValue("10011101100", "0",      "0",       "16");
			SetValue("10011100110", "1",      "1",       "17");
			SetValue("11001110010", "2",      "2",       "18");
			SetValue("11001011100", "3",      "3",       "19");
			SetValue("11001001110", "4",      "4",       "20");
			SetValue("11011100100", "5",      "5",       "21");
			SetValue("11001110100", "6",      "6",       "22");
			SetValue("11101101110", "7",      "7",       "23");
			SetValue("11101001100", "8",      "8",       "24");
			SetValue("11100101100", "9",      "9",       "25");
			SetValue("11100100110", ":",      ":",       "26");
			SetValue("11101100100", ";",      ";",       "27");
			SetValue("11100110100", "<",      "<",       "28");
			SetValue("11100110010", "=",      "=",       "29");
			SetValue("11011011000", ">",      ">",       "30");
			SetValue("11011000110", "?",      "?",       "31");
			SetValue("11000110110", "@",      "@",       "32");
			SetValue("10100011000", "A",      "A",       "33");
			SetValue("10001011000", "B",      "B",       "34");	
			SetValue("10001000110", "C",      "C",       "35");	
			SetValue("10110001000", "D",      "D",       "36");	
			SetValue("10001101000", "E",      "E",       "37");	
			SetValue("10001100010", "F",      "F",       "38");	
			SetValue("11010001000", "G",      "G",       "39");
			SetValue("11000101000", "H",      "H",       "40");
			SetValue("11000100010", "I",      "I",       "41");
			SetValue("10110111000", "J",      "J",       "42");
			SetValue("10110001110", "K",      "K",       "43");
			SetValue("10001101110", "L",      "L",       "44");
			SetValue("10111011000", "M",      "M",       "45");
			SetValue("10111000110", "N",      "N",       "46");
			SetValue("10001110110", "O",      "O",       "47");
			SetValue("11101110110", "P",      "P",       "48");
			SetValue("11010001110", "Q",      "Q",       "49");
			SetValue("11000101110", "R",      "R",       "50");
			SetValue("11011101000", "S",      "S",       "51");
			SetValue("11011100010", "T",      "T",       "52");
			SetValue("11011101110", "U",      "U",       "53");
			SetValue("11101011000", "V",      "V",       "54");
			SetValue("11101000110", "W",      "W",       "55");
			SetValue("11100010110", "X",      "X",       "56");
			SetValue("11101101000", "Y",      "Y",       "57");
			SetValue("11101100010", "Z",      "Z",       "58");
			SetValue("11100011010", "[",      "[",       "59");
			SetValue("11101111010", "\\",      "\\",      "60");
			SetValue("11001000010", "]",      "]",       "61");
			SetValue("11110001010", "^",      "^",       "62");
			SetValue("10100110000", "_",      "_",       "63");
			// Rows whose column holds "?" decode to "?", the same text parsePattern gives for an
			// unmatched pattern.
			SetValue("10100001100", "?",      "`",       "64");
			SetValue("10010110000", "?",      "a",       "65");		
			SetValue("10010000110", "?",      "b",       "66");		
			SetValue("10000101100", "?",      "c",       "67");		
			SetValue("10000100110", "?",      "d",       "68");		
			SetValue("10110010000", "?",      "e",       "69");
			SetValue("10110000100", "?",      "f",       "70");
			SetValue("10011010000", "?",      "g",       "71");
			SetValue("10011000010", "?",      "h",       "72");
			SetValue("10000110100", "?",      "i",       "73");
			SetValue("10000110010", "?",      "j",       "74");
			SetValue("11000010010", "?",      "k",       "75");
			SetValue("11001010000", "?",      "l",       "76");
			SetValue("11110111010", "?",      "m",       "77");
			SetValue("11000010100", "?",      "n",       "78");
			SetValue("10001111010", "?",      "o",       "79");
			SetValue("10100111100", "?",      "p",       "80");
			SetValue("10010111100", "?",      "q",       "81");
			SetValue("10010011110", "?",      "r",       "82");
			SetValue("10111100100", "?",      "s",       "83");
			SetValue("10011110100", "?",      "t",       "84");
			SetValue("10011110010", "?",      "u",       "85");
			SetValue("11110100100", "?",      "v",       "86");
			SetValue("11110010100", "?",      "w",       "87");
			SetValue("11110010010", "?",      "x",       "88");
			SetValue("11011011110", "?",      "y",       "89");
			SetValue("11011110110", "?",      "z",       "90");
			SetValue("11110110110", "?",      "{",       "91");
			SetValue("10101111000", "?",      "|",       "92");
			SetValue("10100011110", "?",      "}",       "93");
			SetValue("10001011110", "?",      "~",       "94");
			SetValue("10111101000", "?",      "?",       "95");
			SetValue("10111100010", "?",      "?",       "96");
			SetValue("11110101000", "?",      "?",       "97");
			SetValue("11110100010", "?",      "?",       "98");
        }

        /// <summary>
        /// Writes the row at Index and advances it, so the order of the calls fixes each row's
        /// position, 0 through 98.
        /// </summary>
        public void SetValue(string strCode, string strModeA, string strModeB, string ModeC)
        {
	        CodeTable2[Index].Code = strCode;
	        CodeTable2[Index].ModeA = strModeA;
	        CodeTable2[Index].ModeB = strModeB;
	        CodeTable2[Index].ModeC = ModeC;
	        Index += 1;
        }

        public string Decode(string strBCData)
        {
	        string strRes = "", strPattern;

	        int nMode = 0;

	        // Only the three start patterns are recognized. Any other first symbol leaves nMode at
	        // 0, set A.
	        if (ExString.SubstringEx(strBCData, 0, 11) == "11010000100") 
	        {
		        nMode = 0;
	        }
	        else if (ExString.SubstringEx(strBCData, 0, 11) == "11010010000") 
	        {
		        nMode = 1;
	        }
	        else if (ExString.SubstringEx(strBCData, 0, 11) == "11010011100") 
	        {
		        nMode = 2;
	        }

            // The bound leaves the last 24 modules, the check and stop symbols, unread. For a
            // 57-module string, i takes 11 and 22 and stops at 33.
            for (int i = 11; i < strBCData.Length - 33; i += 11) 
	        {
		        strPattern = ExString.SubstringEx(strBCData, i, 11);
		        // The three code-change patterns have no table row. Each one switches only out of
		        // another mode; seen in its own mode, it falls to the else branch and adds '?'.
		        if (nMode != 1 && strPattern == "10111101110")
		        {
			        nMode = 1;
		        }
		        else if (nMode != 2 && strPattern == "10111011110")
		        {
			        nMode = 2;
		        }
		        else if (nMode != 0 && strPattern == "11101011110")
		        {
			        nMode = 0;
		        }
		        else
		        {
			        // In set C each symbol adds two digits, so "11001101100" gives "01" there but
			        // "!" in set B.
			        strRes = strRes + parsePattern(strPattern, nMode);
		        }
	        }
	        return strRes;
        }

        public string parsePattern(string pattern, int nMode)
        {
	        string retVal = "";

	        // Every row is scanned. A match fills retVal from the column chosen by nMode (0 for A,
	        // 1 for B, 2 for C). Any other nMode matches no case and ends as '?'.
	        for (int i = 0; i < 99; i++) 
	        {
		        if (CodeTable2[i].Code == pattern) 
		        {
			        switch (nMode) 
			        {
				        case 0:
					        retVal = CodeTable2[i].ModeA;
					        break;
				        case 1:
					        retVal = CodeTable2[i].ModeB;
					        break;
				        case 2:
					        retVal = CodeTable2[i].ModeC;
					        break;
			        }
		        }
	        }
	        if (retVal == "")
		        retVal = "?";

	        return retVal;
        }

        /// <summary>
        /// Code 128 symbols are already module patterns, so no narrow/wide step is needed.
        /// </summary>
        public string EncodeNW(string strBCBin)
        {
	        return strBCBin;
        }
    }
}
