using System;

namespace ReadBarcoderDecoders.Helper
{
	public class CCode39Decoder
	{

		public string Decode(string strBCData)
		{
			//init result
			string strResult = "";
			// Converts the bits to w/n, upper case for bars and lower case for spaces.
			string strCalc = EncodeNW(strBCData);

			//decode data
			for (int i = 10; i < strCalc.Length - 10; i += 10)
				//parse binary strings
				strResult += parsePattern(strCalc.SubstringEx(i, 9));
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
			// Only widths are compared, so bar and space case is dropped.
			pattern = pattern.ToLower();
			//pattern 1
			if (pattern == "wnnwnnnnw") return "1";
			//pattern 2
			if (pattern == "nnwwnnnnw") return "2";
			//pattern 3
			if (pattern == "wnwwnnnnn") return "3";
			//pattern 4
			if (pattern == "nnnwwnnnw") return "4";
			//pattern 5
			if (pattern == "wnnwwnnnn") return "5";
			//pattern 6
			if (pattern == "nnwwwnnnn") return "6";
			//pattern 7
			if (pattern == "nnnwnnwnw") return "7";
			//pattern 8
			if (pattern == "wnnwnnwnn") return "8";
			//pattern 9
			if (pattern == "nnwwnnwnn") return "9";
			//pattern 0
			if (pattern == "nnnwwnwnn") return "0";
			//pattern A
			if (pattern == "wnnnnwnnw") return "A";
			//pattern B
			if (pattern == "nnwnnwnnw") return "B";
			//pattern C
			if (pattern == "wnwnnwnnn") return "C";
			//pattern D
			if (pattern == "nnnnwwnnw") return "D";
			//pattern E
			if (pattern == "wnnnwwnnn") return "E";
			//pattern F
			if (pattern == "nnwnwwnnn") return "F";
			//pattern G
			if (pattern == "nnnnnwwnw") return "G";
			//pattern H
			if (pattern == "wnnnnwwnn") return "H";
			//pattern I
			if (pattern == "nnwnnwwnn") return "I";
			//pattern J
			if (pattern == "nnnnwwwnn") return "J";
			//pattern K
			if (pattern == "wnnnnnnww") return "K";
			//pattern L
			if (pattern == "nnwnnnnww") return "L";
			//pattern M
			if (pattern == "wnwnnnnwn") return "M";
			//pattern N
			if (pattern == "nnnnwnnww") return "N";
			//pattern O
			if (pattern == "wnnnwnnwn") return "O";
			//pattern P
			if (pattern == "nnwnwnnwn") return "P";
			//pattern Q
			if (pattern == "nnnnnnwww") return "Q";
			//pattern R
			if (pattern == "wnnnnnwwn") return "R";
			//pattern S
			if (pattern == "nnwnnnwwn") return "S";
			//pattern T
			if (pattern == "nnnnwnwwn") return "T";
			//pattern U
			if (pattern == "wwnnnnnnw") return "U";
			//pattern V
			if (pattern == "nwwnnnnnw") return "V";
			//pattern W
			if (pattern == "wwwnnnnnn") return "W";
			//pattern X
			if (pattern == "nwnnwnnnw") return "X";
			//pattern Y
			if (pattern == "wwnnwnnnn") return "Y";
			//pattern Z
			if (pattern == "nwwnwnnnn") return "Z";
			//pattern -
			if (pattern == "nwnnnnwnw") return "-";
			//pattern .
			if (pattern == "wwnnnnwnn") return ".";
			//pattern [space]
			if (pattern == "nwwnnnwnn") return " ";
			//pattern *
			if (pattern == "nwnnwnwnn") return "*";
			//pattern $
			if (pattern == "nwnwnwnnn") return "$";
			//pattern /
			if (pattern == "nwnwnnnwn") return "/";
			//pattern +
			if (pattern == "nwnnnwnwn") return "+";
			//pattern %
			if (pattern == "nnnwnwnwn") return "%";
			//no match found
			return "?";
		}
	}
}
