/*
 * Runs the shared SymbologyReads cases through the Silverlight BarcodeReader. Each read copies the
 * row-major pixels into a new WriteableBitmap, passes nKey to SetKey, reads the region and turns
 * the count into entries through Entries.
 */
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
        /// <summary>
        /// xUnit builds a new instance for each test, so the change WithoutTheKeyNothingIsRead
        /// makes to this field stays in that test.
        /// </summary>
        int nKey = 5553;

        protected override List<Tuple<string, string, int>> Read(int[] pixels, int nWidth, int nHeight, int x, int y, int nRegionHeight, int nRegionWidth)
        {
            WriteableBitmap bitmap = new WriteableBitmap(nWidth, nHeight);
            pixels.CopyTo(bitmap.Pixels, 0);
            BarcodeReader reader = new BarcodeReader();
            reader.SetKey(nKey);
            // The last argument is a fifth of the region height, for example 20 for a region 100
            // high.
            int nCount = reader.ReadImage(bitmap, x, y, nRegionHeight, nRegionWidth, nRegionHeight / 5);
            return Entries(reader, nCount);
        }

        [Fact]
        public void WithoutTheKeyNothingIsRead()
        {
            // This key is one away from the default.
            nKey = 5554;
            Assert.Equal(new[] { Tuple.Create("", "", 0) }, Read(Barcodes.Interleaved25("1234")));
        }
    }
}
