using System;
using System.Drawing;
using Alleza.Net.Read1DBarcode;
using ZXing;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// 006's reader through ReadImage and the getters, as a caller uses it, on drawn barcodes.
    /// </summary>
    public class ReadBarcodeTests
    {
        static Bitmap Image(string strModules, int nModule = 2, int nHeight = 100)
        {
            int nWidth;
            int[] pixels = Barcodes.Draw(strModules, nModule, nHeight, out nWidth);
            Bitmap bitmap = new Bitmap(nWidth, nHeight);
            for (int x = 0; x < nWidth; x++)
                for (int y = 0; y < nHeight; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(pixels[y * nWidth + x]));
            return bitmap;
        }

        static ReadBarcode Read(Bitmap bitmap, int nExpected = 1)
        {
            ReadBarcode reader = new ReadBarcode();
            int nCount = DemoNotice.PressOk(() => reader.ReadImage(bitmap, 0, 0, bitmap.Height, bitmap.Width, 5));
            Assert.Equal(nExpected, nCount);
            return reader;
        }

        static void AssertRead(string strType, string strValue, Bitmap bitmap)
        {
            ReadBarcode reader = Read(bitmap);
            Assert.Equal(strType, reader.GetBarCodeType(0));
            Assert.Equal(strValue, reader.GetBarCodeValue(0));
            Assert.Equal(100, reader.GetBarCodeScore(0));
        }

        // Each value holds the symbology's whole character set, so a wrong table entry shows.
        [Fact] public void Code39() { AssertRead("Code39", "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%", Image(Barcodes.Modules(BarcodeFormat.CODE_39, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%"))); }
        [Fact] public void Codabar() { AssertRead("Codabar", "0123456789-$:/.+", Image(Barcodes.Modules(BarcodeFormat.CODABAR, "A0123456789-$:/.+B"))); }
        [Fact] public void Code11() { AssertRead("Code11", "0123456789-", Image(Barcodes.Code11("0123456789-"))); }
        // Printable set B without '?', which the reader counts as unreadable; the digit run switches to set C.
        [Fact] public void Code128() { AssertRead("Code128", Code128Text, Image(Barcodes.Modules(BarcodeFormat.CODE_128, Code128Text))); }
        [Fact] public void Ean13() { AssertRead("EAN 13", "5901234123457", Image(Barcodes.Modules(BarcodeFormat.EAN_13, "5901234123457"))); }
        // The reader puts the parity digit, 0 here, before the eight digits of an EAN-8.
        [Fact] public void Ean8() { AssertRead("EAN 8", "096385074", Image(Barcodes.Modules(BarcodeFormat.EAN_8, "96385074"))); }
        [Fact] public void UpcA() { AssertRead("UPC-A", "0036000291452", Image(Barcodes.Modules(BarcodeFormat.EAN_13, "0036000291452"))); }
        [Fact] public void Interleaved25() { AssertRead("Interleaved25", "0123456789", Image(Barcodes.Interleaved25("0123456789"))); }
        [Fact] public void Industrial25() { AssertRead("Industrial25", "0123456789", Image(Barcodes.Industrial25("0123456789"))); }
        [Fact] public void Matrix25() { AssertRead("Matrix25", "0123456789", Image(Barcodes.Matrix25("0123456789"))); }
        [Fact] public void UpcE() { AssertRead("UPC-E", "04252614", Image(Barcodes.Modules(BarcodeFormat.UPC_E, "04252614"))); }

        internal const string Code128Text = " !\"#$%&'()*+,-./:;<=>@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~012345";

        [Fact]
        public void ReadImageCountsEachBarcodeOnceThoughEveryBandSeesIt()
        {
            Bitmap bitmap = Image(Barcodes.Interleaved25("1234") + new string('0', 40) + Barcodes.Matrix25("5678"));
            ReadBarcode reader = new ReadBarcode();
            Assert.Equal(2, DemoNotice.PressOk(() => reader.ReadImage(bitmap, 0, 0, bitmap.Height, bitmap.Width, 10)));
            Assert.Equal("Interleaved25", reader.GetBarCodeType(0));
            Assert.Equal("1234", reader.GetBarCodeValue(0));
            Assert.Equal("Matrix25", reader.GetBarCodeType(1));
            Assert.Equal("5678", reader.GetBarCodeValue(1));
            Assert.Equal(100, reader.GetBarCodeScore(1));
        }

        [Fact]
        public void AnImageWithoutBarcodeGivesNoEntryAndEmptyGetters()
        {
            Bitmap bitmap = Image("");
            ReadBarcode reader = Read(bitmap, 0);
            Assert.Equal("", reader.GetBarCodeType(0));
            Assert.Equal("", reader.GetBarCodeValue(0));
            Assert.Equal(0, reader.GetBarCodeScore(0));
        }
    }
}
