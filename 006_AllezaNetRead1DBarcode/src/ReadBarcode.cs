/*
 * Reads one-dimensional barcodes from a bitmap by slicing it into horizontal bands and sampling a
 * few rows near each band's middle. VerticalHistogram turns those rows into one gray value per
 * column plus a threshold, CBarcodeScanner1 turns that into lines of bit strings with column
 * positions, and SplitAndDecode hands each line to DecodeBC. DecodeBC picks a decoder through
 * CBarcodeType, scores the text and keeps the best read per position in BCInfoList, which persists
 * across Read calls and is read by index through the GetBarCode methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Alleza.Net.Read1DBarcode
{
    public class ReadBarcode
    {
        private string key;

        public void SetLicenseKey(string strKey)
        {
            key = strKey;
        }

        /// <summary>
        /// Recomputed by VerticalHistogram for each band and copied to the scanner; columns at or
        /// below it count as dark.
        /// </summary>
        private double dThreshold = 0;
        /// <summary>
        /// One averaged gray value per image column, sized in VScanPage and overwritten for each
        /// band.
        /// </summary>
        private float[] histogram;
        private int nRotation = 0;
        private List<BarcodesInfo> BCInfoList = new List<BarcodesInfo>();
        /// <summary>
        /// One stored read with its text, type, source bits, score and the column span x1 to x2.
        /// bDecoded becomes true once a later band shows that span as mostly light, after which
        /// DecodeBC no longer merges new reads into the entry.
        /// </summary>
        private struct BarcodesInfo
        {
            public string strBCData;
            public string strType;
            public string strResult;
            public int nScore;
            public int nRotation;
            public bool bDecoded;
            public int x1;
            public int x2;
        }

        /// <summary>
        /// The message box is modal, so each call waits for the user to press OK before scanning.
        /// </summary>
        public void Read(Bitmap wb, int nScans)
        {


                System.Windows.Forms.MessageBox.Show("This is demo version, Press OK button to continue, please order Alleza .NET 1D Barcode Reader SDK from http://www.barcode-sdk.example");

                VScanPage(wb, nScans);


        }
        Bitmap wbRect;

        /**
        *  Perform a virtical histogram and barcode extraction on the orrigional image,
        *  storing that verticle scan in the Vector histogram
        */
        public void VScanPage(Bitmap wb, int numscans)
        {
            // Bands are ImageHeight / numscans rows tall, and the last one also takes the rows
            // left over at the bottom. With height 102 and 5 scans, the bands start at rows 0,
            // 20, 40, 60 and 80, and the last one is 22 rows tall.
            int ImageHeight = wb.Height;
            int ImageWidth = wb.Width;
            dThreshold = 0;
            // Sized to this image's width because VerticalHistogram and the scanner index it by
            // column.
            histogram = new float[ImageWidth];

            //每行扫描
            for (int i = 0; i < numscans; ++i)
            {
                // numscans must be at least 1, since the band height divides by it.
                int scanStartHeight = (i) * (ImageHeight / numscans);
                int scanEndHeight = i == numscans - 1 ? ImageHeight : ((i) * (ImageHeight / numscans)) + ImageHeight / numscans;
                // Each band is copied pixel by pixel into its own bitmap, so later steps work in
                // band rows starting at 0.
                wbRect = new Bitmap(ImageWidth, scanEndHeight - scanStartHeight);
                //扫描行开始
                for (int j = scanStartHeight; j < scanEndHeight; ++j)
                {
                    //扫描行中所有列
                    for (int k = 0; k < ImageWidth; ++k)
                    {
                        Color pixel = wb.GetPixel(k, j);
                        wbRect.SetPixel(k, j - scanStartHeight, pixel);

                    }
                }
                ImageScanner(wbRect, scanStartHeight, scanEndHeight);
                wbRect.Dispose();

            }


        }

        //扫描每行的条码
        public string ImageScanner(Bitmap wb, int startheight, int endheight)
        {
            string strRows = "";
            int nWidth = wb.Width;
            //检查每列的位置的灰度值
            VerticalHistogram(wb, startheight, endheight, histogram);

            string strBarCodePosInfo = "";
            for (int i = 0; i < nWidth; ++i)
            {
                // Dark columns become "x" and light ones "y", one character per column, for the
                // span check below.
                if (histogram[i] <= dThreshold)
                {
                    strBarCodePosInfo = strBarCodePosInfo + "x";
                }
                else
                    strBarCodePosInfo = strBarCodePosInfo + "y";

            }

            CBarcodeScanner1 BarCodeScanner = new CBarcodeScanner1();
            BarCodeScanner.dThreshold = dThreshold;
            strRows = BarCodeScanner.Scanner(histogram, nWidth);

            int nListPos = 0;
            // Before this band's reads are added, each open entry whose span is now at most 20%
            // dark is closed: a 200-column span with 40 or fewer "x" columns gets bDecoded set.
            for (int bc = 0; bc < BCInfoList.Count; bc++)
            {
                BarcodesInfo bcinfo = BCInfoList[bc];
                if (!bcinfo.bDecoded)
                {
                    string temp = strBarCodePosInfo.SubstringEx(bcinfo.x1, bcinfo.x2 - bcinfo.x1);
                    int l = 0;
                    for (int j = 0; j < bcinfo.x2 - bcinfo.x1; j++)
                    {
                        if (temp.SubstringEx(j, 1) == "x")
                            l++;
                    }
                    if (l <= temp.Length * 0.2) //定位
                    {
                        bcinfo.bDecoded = true;
                        // BarcodesInfo is a struct, so bcinfo is a copy and the flag would be lost
                        // without this write-back; nListPos always equals bc here.
                        BCInfoList[nListPos] = bcinfo;
                    }
                }
                nListPos++;
            }

            if (strRows != "")
            {
                SplitAndDecode(strRows);
            }


            return "";
        }

        /**
      *  Computes a verticle histogram of all the data within the given vector
      *  range of the image file and the desired output array of floats
      */
        public void VerticalHistogram(Bitmap wb, int startheight, int endheight, float[] histogram)
        {
            int defWidth = wb.Width;
            float[] sum = new float[defWidth];
            float Max = 0;
            float Min = 255;
            int i, j;
            int xx;
            float gray;
            int starth, endh;
            // Only rows around the band's middle are read: for a 20-row band starth is 9 and endh
            // 13, so rows 9 to 12; for a 4-row band 1 + 4 exceeds 4, so endh is 2 and only row 1
            // is read.
            starth = ((endheight - startheight) / 2) - 1;
            if (starth + 4 > (endheight - startheight))
                endh = (endheight - startheight) / 2;
            else
                endh = starth + 4;

            int jj = 0;
            for (j = starth; j < endh; ++j)
            {
                for (i = 0; i < defWidth; ++i)
                {

                    Color Pixel = wb.GetPixel(i, j);
                    uint R = Pixel.R;
                    uint G = Pixel.G;
                    uint B = Pixel.B;
                    gray = (float)(R + G + B) / 3;
                    sum[i] = sum[i] + gray;
                }
                ++jj;
            }
            for (xx = 0; xx < defWidth; ++xx)
            {
                // Each column sum is divided by 4 whatever number of rows was read.
                histogram[xx] = sum[xx] / 4;
                if (histogram[xx] > Max)
                    Max = histogram[xx];
                if (histogram[xx] < Min)
                    Min = histogram[xx];
            }
            // The threshold is a fraction of the contrast range, not offset by Min: with Max 240
            // and Min 20 it is 220 / 1.6 = 137.5.
            dThreshold = (Max - Min) / 1.6;
        }

        public void SplitAndDecode(string strData)
        {
            int nStart = 0;
            // temp holds each '\n' position and the loop increment moves past it before the next
            // search; text after the last '\n' is never decoded.
            for (int temp = 0; temp != -1; temp++)
            {
                temp = strData.IndexOf('\n', temp);
                if (temp == -1) return;
                // A line of bits, '\r', "00012", "00345" gives the bit string, nPosX 12 and nPosX1
                // 345; Convert.ToInt32 throws FormatException if those ten characters are not
                // digits.
                string strTemp = strData.SubstringEx(0, temp).SubstringEx(nStart);
                string strResult = strTemp.SubstringEx(0, strTemp.IndexOf('\r'));
                string strPosXY = strTemp.SubstringEx(strTemp.IndexOf('\r') + 1, 10);
                int nPosX = Convert.ToInt32(strPosXY.SubstringEx(0, 5));
                int nPosX1 = Convert.ToInt32(strPosXY.SubstringEx(5, 5));
                DecodeBC(strResult, nPosX, nPosX1);
                nStart = temp + 1;
            }
        }


        public string DecodeBC(string strBCBin, int nPosX, int nPosX1)
        {

            // Rows shorter than 20 characters are dropped before classification.
            if (strBCBin.Length < 20)
                return "";
            string strResult = "";
            string strType = "";
            CBarcodeType BCType = new CBarcodeType();
            int nBarType = BCType.CheckType(strBCBin);
            // CheckType returns a BarcodeType value as a number.
            switch ((BarcodeType)nBarType)
            {
                case BarcodeType.Code39Type:
                    CCode39Decoder Decoder39 = new CCode39Decoder();
                    strResult = Decoder39.Decode(strBCBin);
                    strType = "Code39";
                    break;
                case BarcodeType.CodaBarType:
                    CCodaBarDecoder DecoderCodaBar = new CCodaBarDecoder();
                    strResult = DecoderCodaBar.Decode(strBCBin);
                    strType = "Codabar";
                    break;
                case BarcodeType.Code11Type:
                    CCode11Decoder Decoder11 = new CCode11Decoder();
                    strResult = Decoder11.Decode(strBCBin);
                    strType = "Code11";
                    break;
                case BarcodeType.Code128Type:
                    CCode128Decoder Decoder128 = new CCode128Decoder();
                    Decoder128.InitValue();
                    strResult = Decoder128.Decode(strBCBin);
                    strType = "Code128";
                    break;
                case BarcodeType.EanupcaType:
                    CEanUpcaDecoder DecoderEAN = new CEanUpcaDecoder();
                    strResult = DecoderEAN.Decode(strBCBin);
                    strType = DecoderEAN.strType; //EAN13 or UPCA
                    break;
                case BarcodeType.Code25IntType:
                    CCode25IntDecoder Decoder25int = new CCode25IntDecoder();
                    strResult = Decoder25int.Decode(strBCBin);
                    strType = "Interleaved25";
                    break;
                case BarcodeType.Code25IndType:
                    CCode25IndDecoder Decoder25ind = new CCode25IndDecoder();
                    strResult = Decoder25ind.Decode(strBCBin);
                    strType = "Industrial25";
                    break;
                case BarcodeType.MatrixType:
                    CMatrix25Decoder DecoderMatrix = new CMatrix25Decoder();
                    strResult = DecoderMatrix.Decode(strBCBin);
                    strType = "Matrix25";
                    break;
                case BarcodeType.Upce:
                    CUpceDecoder DecoderUPCE = new CUpceDecoder();
                    strResult = DecoderUPCE.Decode(strBCBin);
                    strType = "UPC-E";
                    break;
                case BarcodeType.ErrorType:
                    strResult = "";
                    break;
                default:
                    break;
            }
            // Results shorter than two characters, including the empty one from ErrorType, are
            // returned without being scored or stored.
            if (strResult.Length >= 2)
            {
                int nScore,nUnreadCount = 0;
                for (int i = 0; i < strResult.Length; i++)
                {
                    if (strResult.SubstringEx(i,1) == "?")
                        nUnreadCount++;
                }
                // The score is 100 minus the percentage of "?" characters, and Convert.ToInt32
                // rounds halves to even: 1 unread of 8 gives 12.5, rounded to 12, so 88.
                if (strResult.IndexOf("?") == -1)
                    nScore = 100;
                else
                nScore = 100 - Convert.ToInt32(Convert.ToDouble(nUnreadCount) / Convert.ToDouble(strResult.Length) * 100);
                // Reads scoring under 60 leave the list untouched; 2 unread of 4 scores 50.
                if (nScore < 60) return "";
                //去重
                bool bAdd = true;
                int h = 0;
                // A read merges with the first open entry of the same type and rotation whose ends
                // both lie within 10 columns: a higher new score removes that entry and appends
                // the new one, otherwise the new read is discarded. h always equals i.
                for (int i = 0; i < BCInfoList.Count; i++)
                {
                    BarcodesInfo bcinfo = BCInfoList[i];
                    if (Math.Abs(bcinfo.x1 - nPosX) <= 10 && Math.Abs(bcinfo.x2 - nPosX1) <= 10 && bcinfo.strType == strType && !bcinfo.bDecoded && bcinfo.nRotation == nRotation)
                    {
                        if (bcinfo.nScore < nScore)
                        {
                            BCInfoList.RemoveAt(h);
                            break;
                        }
                        else
                        {
                            bAdd = false;
                            break;
                        }
                    }
                    h++;
                }
                // New entries start open so later reads at the same position can replace them.
                if (bAdd)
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

        //截取图像部分
        public int ReadImage(Bitmap wb, int x, int y, int nHeight, int nWidth, int nScans)
        {
            // ReadImage takes height before width but CropImage takes width before height; the
            // call passes them in CropImage's order.
            Bitmap wbRect = CropImage(wb, x, y, nWidth, nHeight);
            Read(wbRect, nScans);
            // The count covers every entry in BCInfoList, including those kept from earlier calls.
            return BCInfoList.Count; //统计1位条码的数量
        }
        //截取图像部分,被ReadImage调用
        private Bitmap CropImage(Bitmap Source, int XOffset, int YOffset, int Width, int Height)
        {
            // The requested rectangle must lie inside Source, or GetPixel throws.
            Bitmap Result = new Bitmap(Width, Height);
            for (int i = 0; i <= Height - 1; i++)
            {
                for (int j = 0; j <= Width - 1; j++)
                    Result.SetPixel(j, i, Source.GetPixel(XOffset + j, YOffset + i));
            }
            return Result;
        }

        //检测出来了多个条码时，读取条码的标识
        public string GetBarCodeType(int nIndex)
        {
            // A negative index skips the loop and returns the default struct's type, null. The
            // loop ends with bcThis = BCInfoList[nIndex].
            if (nIndex > (BCInfoList.Count - 1))
                return "";
            BarcodesInfo bcThis = new BarcodesInfo();
            for (int i = 0; i <= nIndex; i++)
            {
                bcThis = BCInfoList[i];
            }
            return bcThis.strType;
        }
        /// <summary>
        /// Entries are in insertion order, but a removal while merging shifts later indices down by
        /// one.
        /// </summary>
        public string GetBarCodeValue(int nIndex)
        {
            if (nIndex > (BCInfoList.Count - 1))
                return "";
            BarcodesInfo bcThis = new BarcodesInfo();
            for (int i = 0; i <= nIndex; i++)
            {
                bcThis = BCInfoList[i];
            }
            return bcThis.strResult;
        }
        /// <summary>
        /// An index past the end gives 0, and a negative one returns the default struct's score,
        /// also 0.
        /// </summary>
        public int GetBarCodeScore(int nIndex)
        {
            if (nIndex > (BCInfoList.Count - 1))
                return 0;
            BarcodesInfo bcThis = new BarcodesInfo();
            for (int i = 0; i <= nIndex; i++)
            {
                bcThis = BCInfoList[i];
            }
            return bcThis.nScore;
        }
    }
}
