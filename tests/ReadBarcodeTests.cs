/*
 * Runs the shared SymbologyReads cases through the ReadBarcode reader. Each read copies the
 * row-major pixels into a Bitmap, calls ReadImage inside DemoNotice.PressOk and turns the count
 * into entries through Entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alleza.Net.Read1DBarcode;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// 006's reader through ReadImage and the getters, as a caller uses it, pressing OK on its
    /// demo notice.
    /// </summary>
    public class ReadBarcodeTests : SymbologyReads
    {
        protected override List<Tuple<string, string, int>> Read(int[] pixels, int nWidth, int nHeight, int x, int y, int nRegionHeight, int nRegionWidth)
        {
            Bitmap bitmap = new Bitmap(nWidth, nHeight);
            for (int i = 0; i < nWidth; i++)
                for (int j = 0; j < nHeight; j++)
                    bitmap.SetPixel(i, j, Color.FromArgb(pixels[j * nWidth + i]));
            ReadBarcode reader = new ReadBarcode();
            // The last argument is always 5 here, whatever the region height.
            int nCount = DemoNotice.PressOk(() => reader.ReadImage(bitmap, x, y, nRegionHeight, nRegionWidth, 5));
            return Entries(reader, nCount);
        }

        [Fact]
        public void ABarcodeInTheTopBandOnlyIsRead()
        {
            int nWidth;
            int[] pixels = Barcodes.Draw(Barcodes.Matrix25("5678"), 2, 100, out nWidth);
            // Every row from 20 down becomes -1, opaque white, so bars remain only in the top 20
            // of the 100 rows.
            for (int i = 20 * nWidth; i < pixels.Length; i++)
                pixels[i] = -1;
            // The whole 100-row region is passed in, and the read still reports the Matrix25 code,
            // followed by the empty entry.
            Assert.Equal(new[] { Tuple.Create("Matrix25", "5678", 100), Tuple.Create("", "", 0) }, Read(pixels, nWidth, 100, 0, 0, 100, nWidth));
        }
    }
}
