using System;
using System.Windows.Media.Imaging;
using BarcodeReader = Alleza.Silverlight.BarcodeReader.BarcodeReader;
using ZXing;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// 008's reader, with 006's joined decoders, called as the viewer control calls it.
    /// </summary>
    public class BarcodeReaderTests
    {
        static WriteableBitmap Image(string strModules)
        {
            int nWidth;
            int[] pixels = Barcodes.Draw(strModules, 2, 100, out nWidth);
            WriteableBitmap bitmap = new WriteableBitmap(nWidth, 100);
            pixels.CopyTo(bitmap.Pixels, 0);
            return bitmap;
        }

        static BarcodeReader Read(WriteableBitmap bitmap, int nKey = 5553)
        {
            BarcodeReader reader = new BarcodeReader();
            reader.SetKey(nKey);
            int nCount = reader.ReadImage(bitmap, 0, 0, bitmap.PixelHeight, bitmap.PixelWidth, bitmap.PixelHeight / 5);
            Assert.Equal(nKey == 5553 ? 1 : 0, nCount);
            return reader;
        }

        static void AssertRead(string strType, string strValue, WriteableBitmap bitmap)
        {
            BarcodeReader reader = Read(bitmap);
            Assert.Equal(strType, reader.GetBarCodeType(0));
            Assert.Equal(strValue, reader.GetBarCodeValue(0));
            Assert.Equal(100, reader.GetBarCodeScore(0));
        }

        [Fact] public void Code39() { AssertRead("Code39", "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%", Image(Barcodes.Modules(BarcodeFormat.CODE_39, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%"))); }
        [Fact] public void Codabar() { AssertRead("Codabar", "0123456789-$:/.+", Image(Barcodes.Modules(BarcodeFormat.CODABAR, "A0123456789-$:/.+B"))); }
        [Fact] public void Code11() { AssertRead("Code11", "0123456789-", Image(Barcodes.Code11("0123456789-"))); }
        [Fact] public void Code128() { AssertRead("Code128", ReadBarcodeTests.Code128Text, Image(Barcodes.Modules(BarcodeFormat.CODE_128, ReadBarcodeTests.Code128Text))); }
        [Fact] public void Ean13() { AssertRead("EAN 13", "5901234123457", Image(Barcodes.Modules(BarcodeFormat.EAN_13, "5901234123457"))); }
        [Fact] public void Ean8() { AssertRead("EAN 8", "096385074", Image(Barcodes.Modules(BarcodeFormat.EAN_8, "96385074"))); }
        [Fact] public void UpcA() { AssertRead("UPC-A", "0036000291452", Image(Barcodes.Modules(BarcodeFormat.EAN_13, "0036000291452"))); }
        [Fact] public void Interleaved25() { AssertRead("Interleaved25", "0123456789", Image(Barcodes.Interleaved25("0123456789"))); }
        [Fact] public void Industrial25() { AssertRead("Industrial25", "0123456789", Image(Barcodes.Industrial25("0123456789"))); }
        [Fact] public void Matrix25() { AssertRead("Matrix25", "0123456789", Image(Barcodes.Matrix25("0123456789"))); }
        [Fact] public void UpcE() { AssertRead("UPC-E", "04252614", Image(Barcodes.Modules(BarcodeFormat.UPC_E, "04252614"))); }

        [Fact]
        public void WithoutTheKeyNothingIsRead()
        {
            Read(Image(Barcodes.Interleaved25("1234")), 5554);
        }

        [Fact]
        public void GettersPastTheLastEntryGiveEmptyAndZero()
        {
            BarcodeReader reader = Read(Image(Barcodes.Interleaved25("1234")));
            Assert.Equal("", reader.GetBarCodeType(1));
            Assert.Equal("", reader.GetBarCodeValue(1));
            Assert.Equal(0, reader.GetBarCodeScore(1));
        }
    }
}
