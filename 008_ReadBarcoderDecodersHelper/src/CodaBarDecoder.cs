using System;

namespace ReadBarcoderDecoders.Helper
{
	public class CodaBarDecoder
	{
		public string Decode(string strBCData)
		{
			//init result
			string strResult = "";
			// The bits come from CBarcodeScanner1, where 1 is a bar unit and 0 is a space unit.
			// After conversion each element is one digit: 1 means wide and 0 means narrow.
			string strCalc = EncodeNW(strBCData);

			//decode data
			for (int i = 8; i < strCalc.Length - 8; i += 8)
				strResult += parsePattern(strCalc.SubstringEx(i, 7));
			//return result
			return strResult;
		}

		public string EncodeNW(string strBCBin)
		{
			/********************************/
			/******Convert to Bin Incodes*****/
			/*1's for narrow and 0's for wide*/
			/********************************/
			strBCBin = strBCBin.Replace("11", "w");
			strBCBin = strBCBin.Replace("1", "n");
			// After the two bar replacements only 0s are still digits, so this pass sees spaces
			// only.
			strBCBin = strBCBin.Replace("00", "w");
			strBCBin = strBCBin.Replace("0", "n");
			/********************************/
			/******Convert Width to Bin******/
			/*** w's for       1's        ***/
			/*** n's for       0's        ***/
			/********************************/
			strBCBin = strBCBin.Replace("w", "1");
			strBCBin = strBCBin.Replace("n", "0");
			return strBCBin;

		}

		public string parsePattern(string pattern)
		{
			//pattern 1
			if (pattern == "0000110") return "1";
			//pattern 2
			if (pattern == "0001001") return "2";
			//pattern 3
			if (pattern == "1100000") return "3";
			//pattern 4
			if (pattern == "0010010") return "4";
			//pattern 5
			if (pattern == "1000010") return "5";
			//pattern 6
			if (pattern == "0100001") return "6";
			//pattern 7
			if (pattern == "0100100") return "7";
			//pattern 8
			if (pattern == "0110000") return "8";
			//pattern 9
			if (pattern == "1001000") return "9";
			//pattern 0
			if (pattern == "0000011") return "0";
			//pattern A
			if (pattern == "0011010") return "A";
			//pattern B
			if (pattern == "0101001") return "B";
			//pattern C
			if (pattern == "0001011") return "C";
			//pattern D
			if (pattern == "0001110") return "D";
			//pattern -
			if (pattern == "0001100") return "-";
			//pattern $
			if (pattern == "0011000") return "$";
			//pattern :
			if (pattern == "1000101") return ":";
			//pattern /
			if (pattern == "1010001") return "/";
			//pattern .
			if (pattern == "1010100") return ".";
			//pattern +
			if (pattern == "0010101") return "+";
			//no match found
			return "?";
		}
	}
}
