/*
 * Turns one scan line of brightness samples into strings of bar (1) and space (0) modules. Samples
 * at or under dThreshold become 'x' and the rest 'y'. GetSmallBarSpace writes the narrowest bar
 * and space runs into nSmallBar and nSmallSpace, and ParseBin uses those widths as the module
 * size. Scanner pads the line with quiet zones, cuts it at long space runs and returns each
 * segment of 30 or more modules with its position.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CBarcodeScanner1
    {
        public double dThreshold;
        /// <summary>
        /// Narrowest runs found by GetSmallBarSpace. 1000 means none was measured, which the
        /// &gt;100 checks catch.
        /// </summary>
        public int nSmallBar;
        public int nSmallSpace;

        public string Scanner(float[] histogram, int Length)
        {
            string strRes = "";

            string strLine = "";
            for (int i = 0; i < Length; i++)
            {
                if (histogram[i] <= dThreshold)
                {
                    strLine = strLine + "x";
                }
                else
                {
                    strLine = strLine + "y";
                }
            }

            // Tries module scales from 0.9 to 3 times the narrowest width, rounded to tenths so
            // that the last one is exactly 3. Each candidate that passes is appended, so one line
            // can give several results.
            for (float rate = 0.9f; rate <= 3; rate = (float)Math.Round(rate + 0.1f, 1))
            {
                string strBlank = "";
                int startPos = -1;
                int endPos = -1;
                bool bLast = false;

                // This is redone on each pass because the segment call below overwrites these
                // shared fields.
                GetSmallBarSpace(strLine);
                if (nSmallBar > 100 || nSmallSpace > 100)
                {
                    break;
                }
                if (Convert.ToBoolean(nSmallSpace))
                {
                    // The gap is ten narrowest spaces wide, so nSmallSpace 3 gives 30 'y'.
                    for (int i = 0; i < nSmallSpace * 10; i++)
                    {
                        strBlank = strBlank + "y";
                    }
                }
                if (strLine == "") break;
                string strBin = "yyyy" + strBlank + strLine + strBlank + "yyyy";
                while (bLast == false)
                {
                    // startPos lands on the first 'y' of that gap, so each segment keeps its
                    // leading space run.
                    startPos = strBin.IndexOf((strBlank + "x"), endPos + 1);
                    if (startPos == -1)
                    {
                        startPos = strBin.IndexOf("x", endPos + 5);
                    }
                    if (startPos == -1) break;

                    // Searching from startPos + 10 keeps the end clear of that gap. With no later
                    // gap, the last bar closes the final segment.
                    endPos = strBin.IndexOf(("x" + strBlank), startPos + 10);
                    if (endPos == -1)
                    {
                        endPos = strBin.LastIndexOf('x');
                        bLast = true;
                    }
                    if (startPos == -1 || endPos == -1 || endPos <= startPos) break;

                    // Keeps the closing bar and the seven 'y' after it, so ParseBin finds the end
                    // of the last bar.
                    string strTmp1 = ExString.SubstringEx(ExString.SubstringEx(strBin, startPos), 0, endPos - startPos + 8);
                    GetSmallBarSpace(strTmp1);
                    if (nSmallBar > 100 || nSmallSpace > 100) return strRes;

                    string strTmp2 = ParseBin(strTmp1, nSmallBar, nSmallSpace, rate);
                    strTmp1 = ExString.SubstringEx(strTmp2, strTmp2.IndexOf('1', 0));
                    strTmp1 = ExString.SubstringEx(strTmp1, 0, strTmp1.LastIndexOf('1') + 1);
                    // The entry is the bits, then '\r', then start and end as five-digit indexes
                    // into the padded string. For example, 12 and 345 give "0001200345".
                    if(strTmp1.Length >= 30) 
                    {
						string strPos = string.Format("{0:00000}{1:00000}", startPos, endPos); 
						strRes = strRes + strTmp1 + '\r' + strPos + '\n';
                    }
                }
            }
            return strRes;
        }

        /// <summary>
        /// Each run becomes ceil(width / (narrowest × fRate)) characters. Width 5 with nSmallBar 2
        /// and fRate 1 gives 2.5, so the j loop writes "111"; width 4 gives "11".
        /// </summary>
        public string ParseBin(string strBCBin, int nSmallBar, int nSmallSpace, float fRate)
        {
	        int nStartPos = 0;
	        int nEndPos = 0;
	        string strTmp = "";
	        float fRes;
	        string f;
		
	        while (nStartPos >= 0 && nEndPos >= 0) 
	        {
		        nStartPos = strBCBin.IndexOf('x', nEndPos);
		        nEndPos = strBCBin.IndexOf('y', nStartPos);
		        if(nEndPos == -1) nEndPos = strBCBin.Length - 1;
		        
		        if(nStartPos == -1 || nEndPos == -1) break;
		        
		        if(nStartPos < nEndPos)
		        {
			        fRes = ((float)(nEndPos - nStartPos))/((float)(nSmallBar*fRate));
			        f = "";
			        for(int j = 0; j < fRes; j++)
			        {
				        f = f + "1";
			        }
			        if(fRate == 3 && f.Length > 1)
			        {
				        strTmp = "11";
			        }
			        else
			        {
				        strTmp = strTmp + f;
			        }
		        }

		        nStartPos = strBCBin.IndexOf('y', nEndPos);
		        
		        if(nStartPos == -1) break;

		        // With no later bar, nEndPos is -1, the trailing space is skipped and the loop
		        // ends.
		        nEndPos = strBCBin.IndexOf('x', nStartPos);
	    
		        if(nStartPos < nEndPos)
		        {
			        fRes = ((float)(nEndPos - nStartPos))/((float)(nSmallSpace*fRate));
			        f = "";
                    for (int j = 0; j < fRes; j++)
                    {
				        f = f + "0";
			        }
			        if(fRate == 3 && f.Length > 1)
			        {
				        strTmp = "00";
			        }
			        else
			        {
				        strTmp = strTmp + f;
			        }
		        }
	        }
		
	        return strTmp;
        }

        /// <summary>
        /// A run is recorded only when the other character follows it, and the counters start at
        /// -1. So the first run counts one short and the last run not at all: "xxxyy" gives
        /// nSmallBar 2 and leaves nSmallSpace at 1000.
        /// </summary>
        public void GetSmallBarSpace(string strBCBin)
        {	
	        int nLenX = -1;
	        int nLenY = -1;

	        nSmallBar = 1000;
	        nSmallSpace = 1000;

	        for (int i = 0; i < strBCBin.Length; i++) 
	        {
		        if (ExString.SubstringEx(strBCBin, i, 1)  == "x") 
		        {
			        if (nLenY < nSmallSpace && nLenY > 0) 
			        {
				        nSmallSpace = nLenY;
			        }
			        nLenY = 0;
			        nLenX = nLenX + 1;
		        } 
		        else 
		        {
			        if (nLenX < nSmallBar && nLenX > 0) 
			        {
				        nSmallBar = nLenX;
			        }
			        nLenX = 0;
			        nLenY = nLenY + 1;                    
		        }
	        }
	    
        }
    }
}
