using System;

namespace ReadBarcoderDecoders.Helper
{
	public class CCode25IntDecoder
	{
		public string Decode(string strBCData)
		{
			//init result
			string strResult = "";
			// Drops the 4-element start and stop frames before conversion.
			string strCalc = EncodeNW((strBCData.SubstringEx(0, strBCData.Length - 4)).SubstringEx(4));

			//decode data
			for (int i = 0; i < strCalc.Length; i += 10)
			{
				string strBars = "";
				string strSpaces = "";

				//Loop through ten elements
				for (int j = 0; j < 10; j += 2)
					//create 5 element string of every second element
					strBars += strCalc.SubstringEx(i + j, 1);
				//parse 5 element bin string
				strResult += parsePattern(strBars);

				//Loop through ten elements
				for (int j = 1; j < 10; j += 2)
					//create 5 element string of every second element
					strSpaces += strCalc.SubstringEx(i + j, 1);
				//parse 5 element bin string
				strResult += parsePattern(strSpaces);
			}
			//return result
			return strResult;
		}

		public string EncodeNW(string strBCBin)
		{
			//NARROW(1) - WIDE(11)
			//SPACE(0)  - BAR(00)

			strBCBin = strBCBin.Replace("11", "W");
			strBCBin = strBCBin.Replace("1", "N");
			strBCBin = strBCBin.Replace("00", "w");
			strBCBin = strBCBin.Replace("0", "n");
			return strBCBin;

		}

		public string parsePattern(string pattern)
		{
			pattern = pattern.ToLower();
			//pattern 1
			if (pattern == "wnnnw") return "1";
			//pattern 2
			if (pattern == "nwnnw") return "2";
			//pattern 3
			if (pattern == "wwnnn") return "3";
			//pattern 4
			if (pattern == "nnwnw") return "4";
			//pattern 5
			if (pattern == "wnwnn") return "5";
			//pattern 6
			if (pattern == "nwwnn") return "6";
			//pattern 7
			if (pattern == "nnnww") return "7";
			//pattern 8
			if (pattern == "wnnwn") return "8";
			//pattern 9
			if (pattern == "nwnwn") return "9";
			//pattern 0
			if (pattern == "nnwwn") return "0";
			//no match found
			return "?";
		}
	}
}
