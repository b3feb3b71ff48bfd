using System;
using System.Collections.Generic;
using System.Drawing;
using Alleza.Net.Read1DBarcode;

namespace Alleza.Tests
{
    /// <summary>
    /// 006's reader through ReadImage and the getters, as a caller uses it, pressing OK on its
    /// demo notice.
    /// </summary>
    public class ReadBarcodeTests : SymbologyReads
    {
        protected override List<Tuple<string, string, int>> Read(string strModules)
        {
            int nWidth;
            int[] pixels = Barcodes.Draw(strModules, 2, 100, out nWidth);
            Bitmap bitmap = new Bitmap(nWidth, 100);
            for (int x = 0; x < nWidth; x++)
                for (int y = 0; y < 100; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(pixels[y * nWidth + x]));
            ReadBarcode reader = new ReadBarcode();
            int nCount = DemoNotice.PressOk(() => reader.ReadImage(bitmap, 0, 0, bitmap.Height, bitmap.Width, 5));
            List<Tuple<string, string, int>> entries = new List<Tuple<string, string, int>>();
            for (int i = 0; i <= nCount; i++)
                entries.Add(Tuple.Create(reader.GetBarCodeType(i), reader.GetBarCodeValue(i), reader.GetBarCodeScore(i)));
            return entries;
        }
    }
}
