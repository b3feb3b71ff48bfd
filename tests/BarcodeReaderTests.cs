using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Xunit;
using BarcodeReader = Alleza.Silverlight.BarcodeReader.BarcodeReader;

namespace Alleza.Tests
{
    /// <summary>
    /// 008's reader, with 006's joined decoders, called as the viewer control calls it.
    /// </summary>
    public class BarcodeReaderTests : SymbologyReads
    {
        static List<Tuple<string, string, int>> Read(string strModules, int nKey)
        {
            int nWidth;
            int[] pixels = Barcodes.Draw(strModules, 2, 100, out nWidth);
            WriteableBitmap bitmap = new WriteableBitmap(nWidth, 100);
            pixels.CopyTo(bitmap.Pixels, 0);
            BarcodeReader reader = new BarcodeReader();
            reader.SetKey(nKey);
            int nCount = reader.ReadImage(bitmap, 0, 0, bitmap.PixelHeight, bitmap.PixelWidth, bitmap.PixelHeight / 5);
            List<Tuple<string, string, int>> entries = new List<Tuple<string, string, int>>();
            for (int i = 0; i <= nCount; i++)
                entries.Add(Tuple.Create(reader.GetBarCodeType(i), reader.GetBarCodeValue(i), reader.GetBarCodeScore(i)));
            return entries;
        }

        protected override List<Tuple<string, string, int>> Read(string strModules)
        {
            return Read(strModules, 5553);
        }

        [Fact]
        public void WithoutTheKeyNothingIsRead()
        {
            Assert.Equal(new[] { Tuple.Create("", "", 0) }, Read(Barcodes.Interleaved25("1234"), 5554));
        }
    }
}
