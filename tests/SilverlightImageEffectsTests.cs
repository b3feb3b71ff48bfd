/*
 * Runs the EffectRules cases through the Silverlight ImageEffects, whose WriteableBitmap.Pixels is
 * row-major with (x, y) at y * width + x. Open makes the calls in the order the class is used: the
 * constructor, SetKey, then SetChoose of the whole bitmap at (0, 0). Pixels turns the GetSource
 * result back into an [x, y] array. The added tests cover Twirl, an effect limited to a chosen
 * region, and GetPixel1 clamping.
 */
using System;
using System.Windows.Media.Imaging;
using Alleza.Silverlight.ImageEffect;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// The Silverlight effects, used as the viewer control uses them: the constructor,
    /// SetKey(7755), SetChoose, the effect, then GetSource.
    /// </summary>
    public class SilverlightImageEffectsTests : EffectRules
    {
        static WriteableBitmap Make(int nWidth, int nHeight, Func<int, int, int> argb)
        {
            WriteableBitmap bitmap = new WriteableBitmap(nWidth, nHeight);
            for (int x = 0; x < nWidth; x++)
                for (int y = 0; y < nHeight; y++)
                    bitmap.Pixels[y * nWidth + x] = argb(x, y);
            return bitmap;
        }

        static ImageEffects Open(WriteableBitmap bitmap)
        {
            ImageEffects effects = new ImageEffects(bitmap);
            effects.SetKey(7755);
            // Choosing the whole bitmap at (0, 0) lets each effect cover the full image.
            effects.SetChoose(bitmap, 0, 0);
            return effects;
        }

        static int[,] Pixels(WriteableBitmap bitmap)
        {
            int[,] pixels = new int[bitmap.PixelWidth, bitmap.PixelHeight];
            for (int x = 0; x < bitmap.PixelWidth; x++)
                for (int y = 0; y < bitmap.PixelHeight; y++)
                    pixels[x, y] = bitmap.Pixels[y * bitmap.PixelWidth + x];
            return pixels;
        }

        protected override int[,] Apply(int nWidth, int nHeight, Func<int, int, int> argb, Action<dynamic> effect)
        {
            ImageEffects effects = Open(Make(nWidth, nHeight, argb));
            effect(effects);
            return Pixels(effects.GetSource());
        }

        protected override object Colour(int argb)
        {
            // This class's Monochrome takes colours as ARGB ints, so the value is passed through
            // unchanged.
            return argb;
        }

        [Fact]
        public void TwirlTurnsPixelsInsideTheCircleByTheirNearnessToTheCentre()
        {
            Func<int, int, int> image = (x, y) => Rgb(x * 10, y * 10, 0);
            int[,] pixels = Apply(21, 21, image, fx => fx.Twirl(180));
            // (15, 10) is halfway out, so it is turned by 90 degrees and takes the colour of (10, 15).
            Assert.Equal(image(10, 15), pixels[15, 10]);
            // The centre (10, 10) stays where it is.
            Assert.Equal(image(10, 10), pixels[10, 10]);
            // (0, 0) and (20, 3) lie more than 10 from the centre, outside the circle, so they are
            // unchanged.
            Assert.Equal(image(0, 0), pixels[0, 0]);
            Assert.Equal(image(20, 3), pixels[20, 3]);
            // An angle of 0 must leave every pixel where it was.
            int[,] unturned = Apply(21, 21, image, fx => fx.Twirl(0));
            for (int x = 0; x < 21; x++)
                for (int y = 0; y < 21; y++)
                    Assert.Equal(image(x, y), unturned[x, y]);
        }

        [Fact]
        public void AnEffectOnAChosenRegionChangesThatRegionOnly()
        {
            Func<int, int, int> image = (x, y) => Rgb(x * 10, y * 10, 30);
            WriteableBitmap bitmap = Make(10, 8, image);
            ImageEffects effects = Open(bitmap);
            // As the control's ChooseRegion builds it: a copy of the selection read through GetPixel1.
            int X1 = 3, Y1 = 2, nwidth = 4, nheight = 5;
            WriteableBitmap source = new WriteableBitmap(nwidth, nheight);
            for (int i = 0; i < nheight; i++)
                for (int j = 0; j < nwidth; j++)
                    source.Pixels[i * nwidth + j] = effects.GetPixel1(j + X1, i + Y1);
            // The copy and its offset are chosen together, so the effect works on the copy and
            // GetSource gives back the full image.
            effects.SetChoose(source, X1, Y1);
            effects.Invert();
            int[,] pixels = Pixels(effects.GetSource());
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 8; y++)
                {
                    bool bInside = x >= X1 && x < X1 + nwidth && y >= Y1 && y < Y1 + nheight;
                    // Inside the region blue becomes 255 - 30 = 225, and (3, 2) becomes (225, 235,
                    // 225).
                    Assert.Equal(bInside ? Rgb(255 - x * 10, 255 - y * 10, 225) : image(x, y), pixels[x, y]);
                }
        }

        [Fact]
        public void GetPixel1ClampsOutOfRangeCoordinatesToTheNearestEdge()
        {
            ImageEffects effects = Open(Make(100, 50, (x, y) => Rgb(x, y, 0)));
            // GetPixel1 returns an ARGB int. On a 100 by 50 image, (-3, 52) clamps to (0, 49).
            Assert.Equal(Rgb(0, 49, 0), effects.GetPixel1(-3, 52));
            Assert.Equal(Rgb(99, 0, 0), effects.GetPixel1(120, -1));
        }
    }
}
