/*
 * Defines each effect rule once for both ImageEffects classes. A subclass builds the image from
 * argb(x, y), runs the effect and returns the pixels as [x, y]. The effect is called through
 * dynamic, so one call such as fx.Blur(1) binds at run time to whichever class Apply passes in.
 * Colour covers the one case where the two classes take a different argument type. Results are
 * checked on RGB only through AssertRgb.
 */
using System;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// The effects' rules, checked on small images made here. 005's class and its Silverlight
    /// version keep the same rules, so each runs these through its own class.
    /// </summary>
    public abstract class EffectRules
    {
        /// <summary>
        /// Makes an image from argb(x, y), runs the effect on it as the library's caller does and
        /// returns the image's pixels after it, as ARGB ints indexed [x, y].
        /// </summary>
        protected abstract int[,] Apply(int nWidth, int nHeight, Func<int, int, int> argb, Action<dynamic> effect);

        /// <summary>
        /// A colour as Monochrome takes it.
        /// </summary>
        protected abstract object Colour(int argb);

        protected static int Rgb(int r, int g, int b)
        {
            // 0xFF000000 is larger than int.MaxValue, so the cast needs unchecked. Alpha is always
            // 255, and Rgb(1, 2, 3) is 0xFF010203. The channels are not masked, so callers keep
            // them within 0 to 255.
            return unchecked((int)0xFF000000) | r << 16 | g << 8 | b;
        }

        protected static void AssertRgb(int r, int g, int b, int argb)
        {
            // Alpha is ignored. The sign bits that >> carries in from a negative argb are removed
            // by the 0xFF masks.
            Assert.Equal(new[] { r, g, b }, new[] { argb >> 16 & 0xFF, argb >> 8 & 0xFF, argb & 0xFF });
        }

        [Fact]
        public void AntiNoiseReplacesAnOutlierByTheWindowMeanAndKeepsTheRest()
        {
            int[,] pixels = Apply(3, 3, (x, y) => x == 1 && y == 1 ? Rgb(250, 250, 250) : Rgb(100, 100, 100), fx => fx.AntiNoise(1));
            AssertRgb(116, 116, 116, pixels[1, 1]); // (8 * 100 + 250) / 9
            AssertRgb(100, 100, 100, pixels[0, 0]);
            // A uniform image has no outlier, so its centre is left as it is.
            AssertRgb(90, 90, 90, Apply(3, 3, (x, y) => Rgb(90, 90, 90), fx => fx.AntiNoise(1))[1, 1]);
        }

        [Fact]
        public void BlurAveragesTheEightNeighboursAndLeavesTheBorder()
        {
            int[,] pixels = Apply(3, 3, (x, y) => x == 1 && y == 1 ? Rgb(200, 200, 200) : Rgb(x * 24 + y * 8, 0, 0), fx => fx.Blur(1));
            AssertRgb(32, 0, 0, pixels[1, 1]); // (0 + 8 + 16 + 24 + 40 + 48 + 56 + 64) / 8, the centre left out
            // The border pixel (2, 1) keeps its own red, 2 * 24 + 1 * 8 = 56.
            AssertRgb(56, 0, 0, pixels[2, 1]);
        }

        [Fact]
        public void DiffuseOnlyMovesColoursFromNearbyPixels()
        {
            int red = Rgb(255, 0, 0), blue = Rgb(0, 0, 255);
            int[,] pixels = Apply(20, 10, (x, y) => x < 10 ? red : blue, fx => fx.Diffuse(1));
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 10; y++)
                {
                    Assert.True(pixels[x, y] == red || pixels[x, y] == blue);
                    // Columns 0 to 8 have only red within one column on either side. Column 9
                    // touches blue at column 10, so these checks hold only if no pixel takes its
                    // colour from more than one column away.
                    if (x < 9)
                        Assert.Equal(red, pixels[x, y]);
                }
        }

        [Fact]
        public void EmbossTakesHalfTheDifferenceToTheNeighbourInTheDirection()
        {
            int[,] pixels = Apply(2, 1, (x, y) => x == 0 ? Rgb(100, 100, 100) : Rgb(50, 50, 50), fx => fx.Emboss(1, 2)); // East
            AssertRgb(152, 152, 152, pixels[0, 0]); // (255 - 50 + 100) / 2
            AssertRgb(127, 127, 127, pixels[1, 0]); // clamped to itself
        }

        [Fact]
        public void FocalBWGreysOutsideTheCentralCircleOnly()
        {
            int[,] pixels = Apply(20, 20, (x, y) => Rgb(200, 100, 50), fx => fx.FocalBW());
            // 117 is the same grey Desaturate gives for (200, 100, 50), and (0, 0) lies outside
            // the circle.
            AssertRgb(117, 117, 117, pixels[0, 0]);
            AssertRgb(200, 100, 50, pixels[10, 10]);
        }

        [Fact]
        public void MonochromeGivesTheFirstColourStrictlyAboveTheLevel()
        {
            int[,] pixels = Apply(2, 1, (x, y) => x == 0 ? Rgb(200, 200, 200) : Rgb(128, 128, 128),
                fx => fx.Monochrome(128, (dynamic)Colour(-1), (dynamic)Colour(Rgb(0, 0, 0))));
            // -1 is opaque white. 200 is above the level and takes the first colour, while 128
            // equals the level and takes the second.
            Assert.Equal(-1, pixels[0, 0]);
            Assert.Equal(Rgb(0, 0, 0), pixels[1, 0]);
        }

        [Fact]
        public void MosaicPaintsEachBlockWithItsSamplePixel()
        {
            int[,] pixels = Apply(9, 9, (x, y) => Rgb(x * 20, y * 20, 0), fx => fx.Mosaic(0, 1));
            // pixels[2, 2] and pixels[4, 4] both carry the (3, 3) sample, 60 and 60. pixels[7, 5]
            // carries the (6, 6) sample, 120 and 120.
            AssertRgb(60, 60, 0, pixels[2, 2]);
            AssertRgb(60, 60, 0, pixels[4, 4]);
            AssertRgb(120, 120, 0, pixels[7, 5]);
            // The blocks on the top and left edges are painted too, from their corner sample.
            AssertRgb(0, 0, 0, pixels[1, 1]);
            AssertRgb(60, 0, 0, pixels[4, 0]);
        }

        [Fact]
        public void GreyNoiseAddsOneBoundedOffsetToAllChannels()
        {
            int[,] pixels = Apply(10, 10, (x, y) => Rgb(100, 100, 100), fx => fx.Noise(0, 10));
            foreach (int argb in pixels)
            {
                int r = argb >> 16 & 0xFF;
                // Comparing the whole int with Rgb(r, r, r) also checks that the channels moved
                // together and that alpha stayed 255.
                Assert.Equal(argb, Rgb(r, r, r));
                // An offset bounded by 10 gives 91 to 109, so an offset of exactly 10 fails.
                Assert.InRange(r, 91, 109);
            }
        }

        [Fact]
        public void SharpenWeighsTheCornersAgainstEightTimesThePixel()
        {
            int[,] pixels = Apply(3, 1, (x, y) => x == 0 ? Rgb(100, 100, 100) : Rgb(60, 60, 60), fx => fx.Sharpen());
            AssertRgb(120, 120, 120, pixels[0, 0]); // (2 * 60 - 6 * 100) / -4
        }

        [Fact]
        public void SharpenEdgeChangesOnlyPixelsWhoseNeighbourhoodVariesEnough()
        {
            Func<int, int, int> image = (x, y) => x == 0 ? Rgb(100, 100, 100) : Rgb(60, 60, 60);
            // The neighbourhood spans 100 - 60 = 40. A threshold of 41 leaves the pixel alone,
            // while 40 applies the same result as Sharpen, 120. The threshold is met at equality.
            AssertRgb(100, 100, 100, Apply(3, 1, image, fx => fx.SharpenEdge(41))[0, 0]);
            AssertRgb(120, 120, 120, Apply(3, 1, image, fx => fx.SharpenEdge(40))[0, 0]);
        }

        [Fact]
        public void MedianRemovesASinglePixelSpike()
        {
            int[,] pixels = Apply(3, 3, (x, y) => x == 1 && y == 1 ? Rgb(255, 255, 255) : Rgb(10, 20, 30), fx => fx.Median(1));
            // Eight of the nine window values are (10, 20, 30), so the median ignores the white
            // spike.
            AssertRgb(10, 20, 30, pixels[1, 1]);
        }

        [Fact]
        public void BrightnessAddsPerChannelAndClamps()
        {
            // 100 + 10 = 110, 100 - 120 clamps to 0 and 100 + 300 clamps to 255.
            AssertRgb(110, 0, 255, Apply(1, 1, (x, y) => Rgb(100, 100, 100), fx => fx.Brightness(10, -120, 300))[0, 0]);
        }

        [Fact]
        public void ContrastScalesAboutMidGrey()
        {
            // Contrast takes 50.0 here, and dynamic binding accepts the double.
            int[,] pixels = Apply(2, 1, (x, y) => x == 0 ? Rgb(0, 0, 0) : Rgb(255, 255, 255), fx => fx.Contrast(50.0));
            AssertRgb(63, 63, 63, pixels[0, 0]);
            AssertRgb(190, 190, 190, pixels[1, 0]);
        }

        [Fact]
        public void GammaMapsThroughThePowerCurveAndIgnoresTinyExponents()
        {
            // An exponent of 0.01 is treated as no change.
            AssertRgb(128, 0, 255, Apply(1, 1, (x, y) => Rgb(128, 0, 255), fx => fx.Gamma(0.01))[0, 0]);
            // 255 * (128 / 255)^2 = 64.25, which gives 64. Channels at 0 and 255 are fixed points
            // of the curve.
            AssertRgb(64, 0, 255, Apply(1, 1, (x, y) => Rgb(128, 0, 255), fx => fx.Gamma(2.0))[0, 0]);
        }

        [Fact]
        public void HueMapsBrightnessOntoARampThroughTheColour()
        {
            int[] levels = { 0, 85, 255 };
            int[,] pixels = Apply(3, 1, (x, y) => Rgb(levels[x], levels[x], levels[x]), fx => fx.Hue(255, 0, 0));
            AssertRgb(0, 0, 0, pixels[0, 0]);
            AssertRgb(255, 0, 0, pixels[1, 0]);
            // The upper ramp is 256 - i long, so entry 255 stops one step short of white.
            AssertRgb(255, 253, 253, pixels[2, 0]);
        }

        [Fact]
        public void DesaturateUsesLuminanceWeights()
        {
            // This is the same 117 that FocalBW leaves outside its circle.
            AssertRgb(117, 117, 117, Apply(1, 1, (x, y) => Rgb(200, 100, 50), fx => fx.Desaturate())[0, 0]);
        }

        [Fact]
        public void InvertSubtractsEachChannelFrom255()
        {
            AssertRgb(245, 235, 225, Apply(1, 1, (x, y) => Rgb(10, 20, 30), fx => fx.Invert())[0, 0]);
        }

        [Fact]
        public void LightnessScalesByPercentAndSkipsNegativeValues()
        {
            // -1 for red is skipped, and 100 percent keeps green and blue.
            AssertRgb(100, 100, 200, Apply(1, 1, (x, y) => Rgb(100, 100, 200), fx => fx.Lightness(-1, 100, 100))[0, 0]);
            // 50 percent of 100 gives 50, and 200 percent of 200 gives 400, which clamps to 255.
            AssertRgb(50, 100, 255, Apply(1, 1, (x, y) => Rgb(100, 100, 200), fx => fx.Lightness(50, 100, 200))[0, 0]);
        }
    }
}
