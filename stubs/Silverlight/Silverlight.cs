// A plain stand-in for the part of Silverlight 5 that the library's non-UI logic calls
// (WriteableBitmap, Color, MessageBox), so that this logic builds and runs here without the
// Silverlight SDK. It is not Silverlight: a bitmap here is only its size and its ARGB pixels in
// rows, and nothing is drawn or shown.
namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public int[] Pixels { get; private set; }

        /// <summary>
        /// Silverlight redraws the bitmap on screen; nothing is shown here.
        /// </summary>
        public void Invalidate()
        {
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// Stand-in for Silverlight's Color: four channel bytes.
    /// </summary>
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }
}

namespace System.Windows
{
    /// <summary>
    /// Stand-in for Silverlight's MessageBox: Silverlight shows a modal box; nothing is shown here.
    /// </summary>
    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
        }
    }
}
