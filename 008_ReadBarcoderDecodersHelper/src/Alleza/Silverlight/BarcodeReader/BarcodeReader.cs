/*
 * Finds and decodes 1D barcodes in a bitmap by sampling horizontal strips and decoding each dark
 * segment with the decoder that CBarcodeType picks. Read checks the key from SetKey and then calls
 * VScanPage, which cuts strips and passes each to ImageScanner. ImageScanner sets the histogram
 * and threshold through VerticalHistogram, runs CBarcodeScanner1, and sends its candidates through
 * SplitAndDecode to DecodeBC. Results build up in BCInfoList, which nothing here clears, so counts
 * and getters cover every read made on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using ReadBarcoderDecoders.Helper;
using CCode128Decoder = Alleza.Net.Read1DBarcode.CCode128Decoder;
using CEanUpcaDecoder = Alleza.Net.Read1DBarcode.CEanUpcaDecoder;
using CUpceDecoder = Alleza.Net.Read1DBarcode.CUpceDecoder;
namespace Alleza.Silverlight.BarcodeReader
{
    public class BarcodeReader
    {
        //Threshold parameter used in calculating the
        //bar/space patterns in the image.
        private double dThreshold;

        /// <summary>
        /// One decoded candidate: its bits, type name, decoded text, score, and the scanner's start
        /// and end positions x1 and x2. bDecoded is set once a later strip is mostly light across
        /// that span, and flagged entries are no longer matched against new reads.
        /// </summary>
        private struct BarcodesInfo
        {
            public string
            strBCData;
            public string
            strType;
            public string
            strResult;
            public int
            nScore;
            public int
            nRotation;
            public bool
            bDecoded;
            public int
            x1;
            public int
            x2;
        };
        //List to hold the barcode informations
        private List<BarcodesInfo> BCInfoList = new List<BarcodesInfo>();

        /// <summary>
        /// Per-column brightness of the current strip. VScanPage sizes it to the image width and
        /// VerticalHistogram fills it.
        /// </summary>
        private float[] histogram;
        /// <summary>
        /// Stored with each entry and compared when merging duplicates; nothing in this class
        /// assigns it, so it stays 0.
        /// </summary>
        private int nRotation;
        private int _Key;
        public void SetKey(int Key)
        {
            _Key = Key;
        }
        public void Read(WriteableBitmap wb, int nScans)
        {
            // Does nothing unless SetKey was given the value compared here.
            if (_Key != 5553)
                return;

            VScanPage(wb, nScans);
        }
        //This function reads a number of scan lines across the image horizontally at a
        // certain height, dependent on the number of scans required.
        public void VScanPage(WriteableBitmap wb, int numscans)
        {
            //FINDING THRESHOLD VALUE
            int height = wb.PixelHeight;
            int width = wb.PixelWidth;
            dThreshold = 0;
            histogram = new float[width];

            //Calculating the Histogram and threshold
            for (int x = 3; x < numscans - 4; x++)
            {
                // Each strip is height/numscans rows tall (integer division), and only strip
                // indices 3 through numscans-5 are read. Example: height 200 and numscans 20 give
                // 10-row strips starting at rows 30, 40, … 150.
                int nStart = x * (height / numscans);
                int nEnd = (x * (height / numscans) + (height / numscans));
                // Copies the strip into its own bitmap, so later code indexes its rows from zero.
                wbRect = new WriteableBitmap(width, nEnd - nStart);
                for (int j = nStart; j < nEnd; j++)
                    for (int i = 0; i < width; i++)
                        wbRect.Pixels[(j - nStart) * width + i] = wb.Pixels[j * width + i];
                wbRect.Invalidate();

                ImageScanner(wbRect, nStart, nEnd);
            }
        }
        private WriteableBitmap wbRect;
        //This function performs a horizontal scan across the image at a certain height.
        //It computes the histogram and finds the threshold value.
        public string ImageScanner(WriteableBitmap wb, int startheight, int endheight)
        {
            // The return value is always empty; the useful output is what is added to or changed
            // in BCInfoList.
            string strResult = "";
            int w = wb.PixelWidth;

            // Must run first, because it fills histogram and sets dThreshold, and both are used
            // below.
            VerticalHistogram(wb, startheight, endheight, histogram);
            string strBin = "";
            int i;
            //Binarizing the histogram with the threshold value
            for (i = 0; i < w; i++)
            {
                if (histogram[i] <= dThreshold)
                    strBin = strBin + "x";
                else
                    strBin = strBin + "y";
            }
            CBarcodeScanner1 scanner = new CBarcodeScanner1();
            scanner.dThreshold = dThreshold;
            strResult = scanner.Scanner(histogram, w);

            int nListPos = 0;
            // nListPos always equals j, so the write goes back to the same entry.
            for (int j = 0; j < BCInfoList.Count; j++)
            {
                BarcodesInfo bcinfo = BCInfoList[j];
                if (!bcinfo.bDecoded)
                {
                    string tmp = strBin.SubstringEx(bcinfo.x1, bcinfo.x2 - bcinfo.x1);
                    int m = 0;
                    for (int k = 0; k < bcinfo.x2 - bcinfo.x1; k++)
                        if (tmp.SubstringEx(k, 1) == "x")
                            m++;
                    // Counts the dark columns of this strip inside the entry's x1..x2 span. If at
                    // most 20% are dark, for example 20 of 100 columns, the entry is flagged and
                    // DecodeBC no longer merges new reads into it.
                    if (m <= tmp.Length * 0.2)
                    {
                        bcinfo.bDecoded = true;
                        BCInfoList[nListPos] = bcinfo;
                    }
                }
                nListPos++;
            }

            if (strResult != "")
                SplitAndDecode(strResult);
            return "";
        }
        //This function is used to calculate the threshold values for the barcode digit recognition.
        public void VerticalHistogram(WriteableBitmap wb, int startheight, int endheight, float[] histogram)
        {
            int width = wb.PixelWidth;
            // Clear histogram
            float[] arrColor = new float[width];

            float fMax = 0;
            float fMin = 255;

            // Averages four rows around the middle of the strip; for a 20-row strip, rows 9 to 12
            // are summed. Strips of 2 to 4 rows sum only one row, and the division by 4 still
            // applies.
            int nStartRow = ((endheight - startheight) / 2) - 1;
            int nEndRow = (nStartRow + 4) > (endheight - startheight) ? ((endheight - startheight) / 2) : (nStartRow + 4);
            for (int j = nStartRow; j < nEndRow; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    // Pixels are 32-bit ARGB ints. The shifts take bits 16-23 (red) and 8-15
                    // (green), the mask takes bits 0-7 (blue), and the three are averaged to a
                    // grey level from 0 to 255.
                    uint pixel = (uint)wb.Pixels[j * width + i];
                    uint R = (pixel << 8 >> 24);
                    uint G = (pixel << 16 >> 24);
                    uint B = (pixel & 0x0000FF);
                    float fAve = (float)(R + G + B) / 3;

                    arrColor[i] = arrColor[i] + fAve;
                }
            }
            for (int l = 0; l < width; l++)
            {
                histogram[l] = arrColor[l] / 4;
                //Assigning max and min values for threshold
                if (histogram[l] > fMax)
                    fMax = histogram[l];
                if (histogram[l] < fMin)
                    fMin = histogram[l];
            }
            // The threshold is the brightness range divided by 1.6, with no offset by the minimum;
            // for example, max 200 and min 40 give 100.
            dThreshold = (fMax - fMin) / 1.6;
        }
        //This function segments and processes the bar/space pattern of a scan line.
        public void SplitAndDecode(string strData)
        {
            int nStart = 0;
            // Each entry holds bits, a carriage return, two 5-digit numbers (start, end) and a
            // newline. IndexOf finds the next newline, nStart marks where the entry began, and the
            // loop's j++ steps past the newline.
            for (int j = 0; j != -1; j++)
            {
                j = strData.IndexOf('\n', j);
                if (j == -1)
                    return;

                string strTmp = strData.SubstringEx(0, j).SubstringEx(nStart);
                string strBCData = strTmp.SubstringEx(0, strTmp.IndexOf('\r'));

                string strPosXY = strTmp.SubstringEx(strTmp.IndexOf('\r') + 1, 10);
                int nPosX = Convert.ToInt32(strPosXY.SubstringEx(0, 5));
                int nPosX1 = Convert.ToInt32(strPosXY.SubstringEx(5, 5));

                DecodeBC(strBCData, nPosX, nPosX1);
                nStart = j + 1;
            }
        }
        public string DecodeBC(string strBCBin, int nPosX, int nPosX1)
        {
            if (strBCBin.Length < 20)
                return "";
            string strResult = "";
            string strType = "";
            CBarcodeType BCType = new CBarcodeType();

            // CheckType picks the decoder. UNKNOWN, or any value without a case, leaves strResult
            // empty.
            switch ((BarcodeTypes)BCType.CheckType(strBCBin))
            {

                case BarcodeTypes.eBCTYPE_CODE39:
                    {
                        CCode39Decoder decoder = new CCode39Decoder(); strResult = decoder.Decode(strBCBin); strType = "Code39"; break;
                    }
                case BarcodeTypes.eBCTYPE_CODABAR:
                    {
                        CCodaBarDecoder decoder = new CCodaBarDecoder(); strResult = decoder.Decode(strBCBin); strType = "Codabar"; break;
                    }
                case BarcodeTypes.eBCTYPE_CODE11:
                    {
                        CCode11Decoder decoder = new CCode11Decoder(); strResult = decoder.Decode(strBCBin); strType = "Code11"; break;
                    }

                case BarcodeTypes.eBCTYPE_CODE128:
                    {
                        CCode128Decoder decoder = new CCode128Decoder(); decoder.InitValue(); strResult = decoder.Decode(strBCBin); strType = "Code128"; break;
                    }

                case BarcodeTypes.eBCTYPE_EAN:
                    {
                        CEanUpcaDecoder decoder = new CEanUpcaDecoder(); strResult = decoder.Decode(strBCBin); strType = decoder.strType; break;
                    }
                case BarcodeTypes.eBCTYPE_INT25:
                    {
                        CCode25IntDecoder decoder = new CCode25IntDecoder(); strResult = decoder.Decode(strBCBin); strType = "Interleaved25"; break;
                    }
                case BarcodeTypes.eBCTYPE_IND25:
                    {
                        CCode25IndDecoder decoder = new CCode25IndDecoder(); strResult = decoder.Decode(strBCBin); strType = "Industrial25"; break;
                    }

                case BarcodeTypes.eBCTYPE_MATRIX25:
                    {
                        CMatrix25Decoder decoder = new CMatrix25Decoder(); strResult = decoder.Decode(strBCBin); strType = "Matrix25"; break;
                    }

                case BarcodeTypes.eBCTYPE_UPCE:
                    {
                        CUpceDecoder decoder = new CUpceDecoder(); strResult = decoder.Decode(strBCBin); strType = "UPC-E"; break;
                    }
                case BarcodeTypes.eBCTYPE_UNKNOWN: strResult = ""; break;
            }

            // Results shorter than 2 characters are returned but not recorded.
            if (strResult.Length >= 2)
            {
                int nScore;
                int nCount = 0;
                for (int m = 0; m < strResult.Length; m++)
                    if (strResult.SubstringEx(m, 1) == "?")
                        nCount++;
                // The score is the percentage of characters that are not '?'. For "12?4", one of 4
                // gives 100 - 25 = 75, and any score under 60 is discarded.
                if (strResult.IndexOf("?") == -1) nScore = 100;
                else
                    nScore = 100 - (Convert.ToInt32((Convert.ToDouble(nCount) / Convert.ToDouble(strResult.Length) * 100)));
                if (nScore < 60)
                    return "";
                bool isNewBarcode = true;
                int k = 0;
                // Looks for an unflagged entry with the same type and rotation whose start and end
                // each lie within 10 pixels. If the new score is higher, that entry is removed
                // here and the new read is added below; otherwise the new read is dropped.
                for (int j = 0; j < BCInfoList.Count; j++)
                {
                    BarcodesInfo bcinfo = BCInfoList[j];
                    if (Math.Abs(bcinfo.x1 - nPosX) <= 10 &&
                        Math.Abs(bcinfo.x2 - nPosX1) <= 10 &&
                        bcinfo.strType == strType &&
                        !bcinfo.bDecoded &&
                        bcinfo.nRotation == nRotation)
                    {
                        if (bcinfo.nScore < nScore)
                        {
                            BCInfoList.RemoveAt(k);
                            break;
                        }
                        else
                        {
                            isNewBarcode = false;
                            break;
                        }
                    }
                    k++;
                }
                if (isNewBarcode)
                {
                    BarcodesInfo bcInfo;
                    bcInfo.strResult = strResult;
                    bcInfo.strType = strType;
                    bcInfo.strBCData = strBCBin;
                    bcInfo.nScore = nScore;
                    bcInfo.x1 = nPosX;
                    bcInfo.x2 = nPosX1;
                    bcInfo.bDecoded = false;
                    bcInfo.nRotation = nRotation;
                    BCInfoList.Add(bcInfo);
                }

            }
            return strResult;
        }
        /// <summary>
        /// Returns the total number of entries held, including entries from earlier calls.
        /// </summary>
        public int ReadImage(WriteableBitmap wb, int x, int y, int nHeight, int nWidth, int nScans)
        {
            WriteableBitmap wbCrop = CropImage(wb, x, y, nWidth, nHeight);
            wbCrop.Invalidate();
            Read(wbCrop, nScans);
            return BCInfoList.Count;
        }

        /// <summary>
        /// Copies one row at a time with Array.Copy; for example, source width 640 and offset (10,
        /// 5) start row 0 at index 10 + 5*640 = 3210.
        /// </summary>
        private WriteableBitmap CropImage(WriteableBitmap Source, int XOffset, int YOffset, int Width, int Height)
        {
            int w = Source.PixelWidth;
            WriteableBitmap ret = new WriteableBitmap(Width, Height);
            for (int y = 0; y <= Height - 1; y++)
            {
                int nSourceIndex = XOffset + ((YOffset + y) * w);
                int nResultIndex = y * Width;
                Array.Copy(Source.Pixels, nSourceIndex, ret.Pixels, nResultIndex, Width);
            }
            return ret;
        }
        public string GetBarCodeType(int nIndex)
        {
            // An index past the end gives ""; a negative index skips the loop and returns the
            // default struct's strType, which is null.
            if (nIndex > BCInfoList.Count - 1)
                return "";

            BarcodesInfo cBCInfo = new BarcodesInfo();
            for (int i = 0; i <= nIndex; i++)
            {
                cBCInfo = BCInfoList[i];
            }

            return cBCInfo.strType;
        }
        public string GetBarCodeValue(int nIndex)
        {
            if (nIndex > BCInfoList.Count - 1)
                return "";

            BarcodesInfo cBCInfo = new BarcodesInfo();
            for (int i = 0; i <= nIndex; i++)
            {
                cBCInfo = BCInfoList[i];
            }
            return cBCInfo.strResult;
        }
        public int GetBarCodeScore(int nIndex)
        {
            if (nIndex > BCInfoList.Count - 1)
                return 0;

            BarcodesInfo cBCInfo = new BarcodesInfo();
            for (int i = 0; i <= nIndex; i++)
            {
                cBCInfo = BCInfoList[i];
            }
            return cBCInfo.nScore;
        }
    }
}
