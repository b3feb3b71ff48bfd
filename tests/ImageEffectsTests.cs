/*
 * Runs the EffectRules cases on the System.Drawing ImageEffects and adds checks of this class
 * alone. Apply builds a Bitmap with SetPixel and opens ImageEffects through DemoNotice.PressOk.
 * After the effect it reads GetSource back with GetPixel into an [x, y] array of ARGB ints. The
 * added tests cover GetPixel clamping, SetSource, an offset SetChoose and the single-channel
 * shifts.
 */
using System;
using System.Drawing;
using Alleza.Net.ImageEffects;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// 005's effects, each opened through the constructor and its demo notice.
    /// </summary>
    public class ImageEffectsTests : EffectRules
    {
        static Bitmap Make(int nWidth, int nHeight, Func<int, int, int> argb)
        {
            Bitmap bitmap = new Bitmap(nWidth, nHeight);
            for (int x = 0; x < nWidth; x++)
                for (int y = 0; y < nHeight; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(argb(x, y)));
            return bitmap;
        }

        static ImageEffects Open(Bitmap bitmap)
        {
            // The constructor runs inside DemoNotice.PressOk, which hands back the instance the
            // lambda builds.
            return DemoNotice.PressOk(() => new ImageEffects(bitmap));
        }

        protected override int[,] Apply(int nWidth, int nHeight, Func<int, int, int> argb, Action<dynamic> effect)
        {
            Bitmap bitmap = Make(nWidth, nHeight, argb);
            ImageEffects effects = Open(bitmap);
            effect(effects);
            // The pixels are read from whatever bitmap the effects hold after the effect, not from
            // the bitmap passed in.
            Bitmap result = effects.GetSource();
            int[,] pixels = new int[nWidth, nHeight];
            for (int x = 0; x < nWidth; x++)
                for (int y = 0; y < nHeight; y++)
                    pixels[x, y] = result.GetPixel(x, y).ToArgb();
            return pixels;
        }

        protected override object Colour(int argb)
        {
            // This class's Monochrome takes Color, so the int is turned into one.
            return Color.FromArgb(argb);
        }

        [Fact]
        public void GetPixelClampsOutOfRangeCoordinatesToTheNearestEdge()
        {
            ImageEffects effects = Open(Make(100, 50, (x, y) => Rgb(x, y, 0)));
            // On a 100 by 50 image, (-3, 52) clamps to (0, 49) and (120, -1) clamps to (99, 0).
            AssertRgb(0, 49, 0, effects.GetPixel(-3, 52).ToArgb());
            AssertRgb(99, 0, 0, effects.GetPixel(120, -1).ToArgb());
            AssertRgb(7, 8, 0, effects.GetPixel(7, 8).ToArgb());
        }

        [Fact]
        public void SetSourceMakesTheEffectsWorkOnTheGivenBitmap()
        {
            Bitmap first = Make(2, 2, (x, y) => Rgb(1, 2, 3));
            Bitmap second = Make(3, 1, (x, y) => Rgb(10, 20, 30));
            ImageEffects effects = Open(first);
            effects.SetSource(second);
            effects.Invert();
            // Assert.Same checks identity: the effect changed the second bitmap itself.
            Assert.Same(second, effects.GetSource());
            for (int x = 0; x < 3; x++)
                AssertRgb(245, 235, 225, second.GetPixel(x, 0).ToArgb());
            // The first bitmap keeps its pixels once it has been replaced.
            AssertRgb(1, 2, 3, first.GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void FocalBWAfterAnOffsetChoiceMovesTheCentreAndPaintsInPlace()
        {
            Bitmap bitmap = Make(20, 20, (x, y) => Rgb(200, 100, 50));
            ImageEffects effects = Open(bitmap);
            effects.SetChoose(bitmap, 5, 5);
            effects.FocalBW();
            // Both checks read the original bitmap, so FocalBW painted it in place. With the
            // offset (5, 5), the corner (19, 19) keeps its colour while (0, 0) turns grey.
            AssertRgb(117, 117, 117, bitmap.GetPixel(0, 0).ToArgb());
            AssertRgb(200, 100, 50, bitmap.GetPixel(19, 19).ToArgb());
        }

        [Fact]
        public void RedGreenAndBlueEachShiftTheirOwnChannelOnly()
        {
            Bitmap bitmap = Make(1, 1, (x, y) => Rgb(100, 100, 100));
            ImageEffects effects = Open(bitmap);
            // The calls accumulate on one pixel: 100 + 30 = 130, then green 100 - 120 clamps to 0,
            // then blue 100 + 200 clamps to 255. Each call leaves the earlier channels as they
            // are.
            effects.Red(30);
            AssertRgb(130, 100, 100, bitmap.GetPixel(0, 0).ToArgb());
            effects.Green(-120);
            AssertRgb(130, 0, 100, bitmap.GetPixel(0, 0).ToArgb());
            effects.Blue(200);
            AssertRgb(130, 0, 255, bitmap.GetPixel(0, 0).ToArgb());
        }
    }
}
