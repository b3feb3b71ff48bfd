/*
 * Turns a strip's brightness profile into candidate barcode bit strings. Scanner marks each column
 * 'x' (dark) or 'y'. For each width rate it pads the line with quiet zones ten times the narrowest
 * space, cuts out segments and converts each one with ParseBin. Each kept segment is emitted as
 * its bits, a carriage return, its 5-digit start and end indices in the padded string, and a
 * newline. GetSmallBarSpace returns its results through the nSmallBar and nSmallSpace fields, so
 * it runs before each ParseBin call.
 */
using System;

namespace ReadBarcoderDecoders.Helper
{
	public class CBarcodeScanner1
	{
		public double dThreshold;
		public int nSmallBar = 0;
		public int nSmallSpace = 0;
		public string Scanner(float[] histogram, int Length)
		{
			string strResult = "";
			string strLine = "";

			for (int i = 0; i < Length; i++)
			{
				if (histogram[i] <= dThreshold)
					strLine = strLine + "x";
				else
					strLine += "y";
			}

			// Tries width rates from 0.9 to 3 in steps of 0.1, rounded so that the last is exactly
			// 3, so the same strip can yield several candidates.
			for (float rate = 0.9f; rate <= 3; rate = (float)Math.Round(rate + 0.1f, 1))
			{
				string strBlank = "";
				int start = -1, end = -1;
				bool ends = false;
				GetSmallBarSpace(strLine);

				// A value of 1000 means no run was measured; anything over 100 stops the search.
				if (nSmallBar > 100 || nSmallSpace > 100)
					break;

				if (Convert.ToBoolean(nSmallSpace))
					for (int i = 0; i < nSmallSpace * 10; i++)
						strBlank = strBlank + "y";

				if (strLine == "")
					continue;
				string strBin = "yyyy" + strBlank + strLine + strBlank + "yyyy";

				while (!ends)
				{
					// A segment starts at the first dark column after a quiet zone, or at the next
					// dark column if no quiet zone is found. It ends at a dark column followed by
					// a quiet zone, at least 10 characters on; if there is none, the last dark
					// column closes the final segment.
					start = strBin.IndexOf(strBlank + "x", end + 1);
					if (start == -1)
						start = strBin.IndexOf("x", end + 5);
					if (start == -1)
						break;

					end = strBin.IndexOf("x" + strBlank, start + 10);
					if (end == -1)
					{
						end = strBin.LastIndexOf('x');
						ends = true;
					}
					if (start == -1 || end == -1 || end <= start)
						break;

					string strBCBin = strBin.SubstringEx(start).SubstringEx(0, end - start + 8);
					GetSmallBarSpace(strBCBin);

					if (nSmallBar > 100 || nSmallSpace > 100)
						return strResult;

					string strBits = ParseBin(strBCBin, nSmallBar, nSmallSpace, rate);
					strBCBin = strBits.SubstringEx(strBits.IndexOf('1', 0));
					strBCBin = strBCBin.SubstringEx(0, strBCBin.LastIndexOf('1') + 1);
					// The bits are trimmed to the outermost '1's, and only strings of 30 or more
					// bits are kept.
					if (strBCBin.Length >= 30)
					{
						string strPos = string.Format("{0:00000}{1:00000}", start, end);
						strResult = strResult + strBCBin + "\r" + strPos + "\n";
					}
				}
			}
			return strResult;
		}
		public string ParseBin(string strBCBin, int nSmallBar, int nSmallSpace, float fRate)
		{
			int nBegin = 0;
			int nStop = 0;
			string strResult = "";
			while (nBegin >= 0 && nStop >= 0)
			{
				nBegin = strBCBin.IndexOf('x', nStop);
				nStop = strBCBin.IndexOf('y', nBegin);
				if (nStop == -1)
					nStop = strBCBin.Length - 1;
				if (nBegin == -1 || nStop == -1)
					break;
				if (nBegin < nStop)
				{
					// Each run becomes ceil(width / (narrowest * rate)) symbols; for example, a
					// 7-pixel bar with narrowest 3 at rate 1 gives 2.33, so three '1's.
					float wBlock = (nStop - nBegin) / (nSmallBar * fRate);
					string strBar = "";
					for (int i = 0; i < wBlock; i++)
						strBar = strBar + "1";
					if (fRate == 3 && strBar.Length > 1)
						strResult = "11";
					else
						strResult = strResult + strBar;
				}
				nBegin = strBCBin.IndexOf('y', nStop);
				if (nBegin == -1)
					break;
				nStop = strBCBin.IndexOf('x', nBegin);
				if (nBegin < nStop)
				{
					float wBlock = (nStop - nBegin) / (nSmallSpace * fRate);
					string strSpace = "";
					for (int i = 0; i < wBlock; i++)
						strSpace = strSpace + "0";
					if (fRate == 3 && strSpace.Length > 1)
						strResult = "00";
					else
						strResult = strResult + strSpace;
				}
			}
			return strResult;
		}
		public void GetSmallBarSpace(string strBCBin)
		{
			int nBarCount = -1;
			int nSpaceCount = -1;

			// The counters start at -1, so the first run measures one short, and the last run is
			// never recorded; unmeasured widths stay at 1000.
			nSmallBar = 1000;
			nSmallSpace = 1000;

			for (int i = 0; i < strBCBin.Length; i++)
			{
				if (strBCBin.SubstringEx(i, 1) == "x")
				{
					if (nSpaceCount < nSmallSpace && nSpaceCount > 0)
						nSmallSpace = nSpaceCount;
					nSpaceCount = 0;
					nBarCount++;
					continue;
				}
				else
				{
					if (nBarCount < nSmallBar && nBarCount > 0)
						nSmallBar = nBarCount;
					nBarCount = 0;
					nSpaceCount++;
					continue;
				}
			}
		}
	}
}
