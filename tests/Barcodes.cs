using System;
using System.Text;
using ZXing;
using ZXing.OneD;

namespace Alleza.Tests
{
    /// <summary>
    /// Barcode images for the reader tests: module strings ('1' bar, '0' space) from ZXing.Net's
    /// writers, or from the published narrow/wide patterns for the symbologies that it lacks,
    /// drawn at whole pixels per module between quiet zones.
    /// </summary>
    static class Barcodes
    {
        public static string Modules(BarcodeFormat format, string strValue)
        {
            OneDimensionalCodeWriter writer;
            switch (format)
            {
                case BarcodeFormat.CODE_39: writer = new Code39Writer(); break;
                case BarcodeFormat.CODABAR: writer = new CodaBarWriter(); break;
                case BarcodeFormat.CODE_128: writer = new Code128Writer(); break;
                case BarcodeFormat.EAN_13: writer = new EAN13Writer(); break;
                case BarcodeFormat.EAN_8: writer = new EAN8Writer(); break;
                case BarcodeFormat.UPC_E: writer = new UPCEWriter(); break;
                default: throw new ArgumentException(format.ToString());
            }
            StringBuilder modules = new StringBuilder();
            foreach (bool bBar in writer.encode(strValue))
                modules.Append(bBar ? '1' : '0');
            return modules.ToString();
        }

        // The 2 of 5 digit patterns, five elements each, 'w' wide.
        static readonly string[] TwoOfFive = { "nnwwn", "wnnnw", "nwnnw", "wwnnn", "nnwnw", "wnwnn", "nwwnn", "nnnww", "wnnwn", "nwnwn" };

        /// <summary>
        /// Elements alternate bar and space, starting with a bar: 'n' is one module, 'w' two.
        /// </summary>
        public static string FromElements(string strElements)
        {
            StringBuilder modules = new StringBuilder();
            for (int i = 0; i < strElements.Length; i++)
                modules.Append(i % 2 == 0 ? '1' : '0', strElements[i] == 'w' ? 2 : 1);
            return modules.ToString();
        }

        public static string Interleaved25(string strDigits)
        {
            StringBuilder elements = new StringBuilder("nnnn");
            for (int i = 0; i < strDigits.Length; i += 2)
                for (int j = 0; j < 5; j++)
                    elements.Append(TwoOfFive[strDigits[i] - '0'][j]).Append(TwoOfFive[strDigits[i + 1] - '0'][j]);
            return FromElements(elements.Append("wnn").ToString());
        }

        /// <summary>
        /// Industrial 2 of 5: the digits are in the bars only, every space narrow.
        /// </summary>
        public static string Industrial25(string strDigits)
        {
            StringBuilder elements = new StringBuilder("wnwnnn");
            foreach (char c in strDigits)
                foreach (char e in TwoOfFive[c - '0'])
                    elements.Append(e).Append('n');
            return FromElements(elements.Append("wnnnw").ToString());
        }

        /// <summary>
        /// Matrix 2 of 5: three bars and two spaces a digit, a narrow space between characters.
        /// </summary>
        public static string Matrix25(string strDigits)
        {
            StringBuilder elements = new StringBuilder("wnnnnn");
            foreach (char c in strDigits)
                elements.Append(TwoOfFive[c - '0']).Append('n');
            return FromElements(elements.Append("wnnnn").ToString());
        }

        public static string Code11(string strValue)
        {
            const string strChars = "0123456789-";
            string[] patterns = { "nnnnw", "wnnnw", "nwnnw", "wwnnn", "nnwnw", "wnwnn", "nwwnn", "nnnww", "wnnwn", "wnnnn", "nnwnn" };
            StringBuilder elements = new StringBuilder("nnwwnn");
            foreach (char c in strValue)
                elements.Append(patterns[strChars.IndexOf(c)]).Append('n');
            return FromElements(elements.Append("nnwwn").ToString());
        }

        /// <summary>
        /// ARGB pixels, white with black bars the full height, twenty modules of quiet zone each side.
        /// </summary>
        public static int[] Draw(string strModules, int nModule, int nHeight, out int nWidth)
        {
            string strLine = new string('0', 20) + strModules + new string('0', 20);
            nWidth = strLine.Length * nModule;
            int[] pixels = new int[nWidth * nHeight];
            for (int x = 0; x < nWidth; x++)
                for (int y = 0; y < nHeight; y++)
                    pixels[y * nWidth + x] = strLine[x / nModule] == '1' ? unchecked((int)0xFF000000) : -1;
            return pixels;
        }
    }
}
