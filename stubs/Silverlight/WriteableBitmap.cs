// A plain stand-in for the part of Silverlight 5's WriteableBitmap that the library's non-UI
// logic calls, so that this logic builds and runs here without the Silverlight SDK. It is not
// Silverlight: a bitmap here is only its size and its pixels, as ARGB ints in rows.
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
