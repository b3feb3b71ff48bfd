using System;

namespace ReadBarcoderDecoders.Helper
{
	public class CCode25IndDecoder
	{
		public string Decode(string strBCData)
		{
			//init result
			string strResult = "";
			// Drops the 8-element start frame and the 7-element stop frame.
			string strCalc = EncodeNW((strBCData.SubstringEx(0, strBCData.Length - 7)).SubstringEx(8));
			//decode data
			for (int i = 0; i < strCalc.Length; i += 5)
			  //parse binary strings
			  strResult += parsePattern(strCalc.SubstringEx(i, 5));
			//return result
			return strResult;
		}

		public string EncodeNW(string strBCBin)
		{
			//NARROW(1) - WIDE(11)
			//SPACE(0)  - BAR(00)

			strBCBin = strBCBin.Replace("11", "W");
			strBCBin = strBCBin.Replace("1", "N");
		    // Spaces carry no data here, so every 0 is deleted rather than converted.
		    strBCBin = strBCBin.Replace("0", "");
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
