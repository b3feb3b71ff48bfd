using System;

namespace ReadBarcoderDecoders.Helper
{
	public class CCode11Decoder
	{
		public string Decode(string strBCData)
		{
			//init result
			string strResult = "";
			// Each element becomes one digit, 1 for wide and 0 for narrow.
			string strCalc = EncodeNW(strBCData);

			//decode data
			for (int i = 6; i < strCalc.Length - 6; i += 6)
				strResult += parsePattern(strCalc.SubstringEx(i, 5));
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
			if (pattern == "10001") return "1";
			//pattern 2
			if (pattern == "01001") return "2";
			//pattern 3
			if (pattern == "11000") return "3";
			//pattern 4
			if (pattern == "00101") return "4";
			//pattern 5
			if (pattern == "10100") return "5";
			//pattern 6
			if (pattern == "01100") return "6";
			//pattern 7
			if (pattern == "00011") return "7";
			//pattern 8
			if (pattern == "10010") return "8";
			//pattern 9
			if (pattern == "10000") return "9";
			//pattern 0
			if (pattern == "00001") return "0";
			//pattern -
			if (pattern == "00100") return "-";
			//no match found
			return "?";
		}
	}
}
