using System;
using System.Drawing;
using Alleza.Net.Read1DBarcode;

namespace ReadBarcodeExample
{
    /// <summary>
    /// Reads the 1D barcodes of an image file and prints each one's type, value and score.
    /// Usage: ReadBarcodeExample.exe image [scans]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ReadBarcodeExample.exe image [scans]");
                return 1;
            }
            Bitmap bitmap = new Bitmap(Image.FromFile(args[0]));
            int nScans = args.Length > 1 ? Convert.ToInt32(args[1]) : 5;
            ReadBarcode reader = new ReadBarcode();
            int nCount = reader.ReadImage(bitmap, 0, 0, bitmap.Height, bitmap.Width, nScans);
            for (int i = 0; i < nCount; i++)
                Console.WriteLine("{0}\t{1}\t{2}", reader.GetBarCodeType(i), reader.GetBarCodeValue(i), reader.GetBarCodeScore(i));
            return 0;
        }
    }
}
