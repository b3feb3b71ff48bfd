using System;
using System.Collections.Generic;
using ZXing;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// What the 1D barcode readers must read, on drawn barcodes. 006's reader and the Silverlight
    /// one (008 with 006's joined decoders) each run these through their own class.
    /// </summary>
    public abstract class SymbologyReads
    {
        /// <summary>
        /// Reads the given region of an image of ARGB pixels as the reader's caller does and
        /// returns each entry that ReadImage counts through the getters, then what the getters
        /// give one past the last.
        /// </summary>
        protected abstract List<Tuple<string, string, int>> Read(int[] pixels, int nWidth, int nHeight, int x, int y, int nRegionHeight, int nRegionWidth);

        /// <summary>
        /// Reads the whole of a 100-row image of the modules.
        /// </summary>
        protected List<Tuple<string, string, int>> Read(string strModules)
        {
            int nWidth;
            int[] pixels = Barcodes.Draw(strModules, 2, 100, out nWidth);
            return Read(pixels, nWidth, 100, 0, 0, 100, nWidth);
        }

        /// <summary>
        /// What the reader's getters give for each of the nCount entries, then one past the last.
        /// </summary>
        protected static List<Tuple<string, string, int>> Entries(dynamic reader, int nCount)
        {
            List<Tuple<string, string, int>> entries = new List<Tuple<string, string, int>>();
            for (int i = 0; i <= nCount; i++)
                entries.Add(Tuple.Create((string)reader.GetBarCodeType(i), (string)reader.GetBarCodeValue(i), (int)reader.GetBarCodeScore(i)));
            return entries;
        }

        void AssertRead(string strType, string strValue, string strModules)
        {
            // Every band sees the barcode, and it still makes one entry.
            Assert.Equal(new[] { Tuple.Create(strType, strValue, 100), Tuple.Create("", "", 0) }, Read(strModules));
        }

        // Each value holds the symbology's whole character set, so a wrong table entry shows.
        [Fact] public void Code39() { AssertRead("Code39", Code39Text, Barcodes.Modules(BarcodeFormat.CODE_39, Code39Text)); }
        [Fact] public void Codabar() { AssertRead("Codabar", "0123456789-$:/.+", Barcodes.Modules(BarcodeFormat.CODABAR, "A0123456789-$:/.+B")); }
        [Fact] public void Code11() { AssertRead("Code11", "0123456789-", Barcodes.Code11("0123456789-")); }
        // Printable set B without '?', which the reader counts as unreadable; the digit run switches to set C.
        [Fact] public void Code128() { AssertRead("Code128", Code128Text, Barcodes.Modules(BarcodeFormat.CODE_128, Code128Text)); }
        [Fact] public void Ean13() { AssertRead("EAN 13", "5901234123457", Barcodes.Modules(BarcodeFormat.EAN_13, "5901234123457")); }
        [Fact] public void Ean8() { AssertRead("EAN 8", "96385074", Barcodes.Modules(BarcodeFormat.EAN_8, "96385074")); }
        [Fact] public void UpcA() { AssertRead("UPC-A", "0036000291452", Barcodes.Modules(BarcodeFormat.EAN_13, "0036000291452")); }
        [Fact]
        public void Interleaved25()
        {
            AssertRead("Interleaved25", "0123456789", Barcodes.Interleaved25("0123456789"));
            // Its middle five modules are narrow bar, space, bar, as in an EAN's centre guard.
            AssertRead("Interleaved25", "341278", Barcodes.Interleaved25("341278"));
        }
        [Fact] public void Industrial25() { AssertRead("Industrial25", "0123456789", Barcodes.Industrial25("0123456789")); }
        [Fact] public void Matrix25() { AssertRead("Matrix25", "0123456789", Barcodes.Matrix25("0123456789")); }
        [Fact] public void UpcE() { AssertRead("UPC-E", "04252614", Barcodes.Modules(BarcodeFormat.UPC_E, "04252614")); }

        const string Code39Text = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
        const string Code128Text = " !\"#$%&'()*+,-./:;<=>@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~012345";

        [Fact]
        public void ReadImageCountsEachBarcodeOfTheImage()
        {
            List<Tuple<string, string, int>> entries = Read(Barcodes.Interleaved25("1234") + new string('0', 40) + Barcodes.Matrix25("5678"));
            Assert.Equal(new[] { Tuple.Create("Interleaved25", "1234", 100), Tuple.Create("Matrix25", "5678", 100), Tuple.Create("", "", 0) }, entries);
        }

        [Fact]
        public void ReadImageReadsOnlyTheGivenRegion()
        {
            int nWidth;
            int[] pixels = Barcodes.Draw(Barcodes.Interleaved25("1234") + new string('0', 40) + Barcodes.Matrix25("5678"), 2, 100, out nWidth);
            // The Matrix 2 of 5 barcode starts at module 96, after twenty modules of quiet zone.
            List<Tuple<string, string, int>> entries = Read(pixels, nWidth, 100, 152, 20, 80, nWidth - 152);
            Assert.Equal(new[] { Tuple.Create("Matrix25", "5678", 100), Tuple.Create("", "", 0) }, entries);
        }

        [Fact]
        public void AnImageWithoutBarcodeGivesNoEntryAndEmptyGetters()
        {
            Assert.Equal(new[] { Tuple.Create("", "", 0) }, Read(""));
        }
    }
}
