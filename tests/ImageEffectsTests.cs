using System;
using System.Drawing;
using Alleza.Net.ImageEffects;
using Xunit;

namespace Alleza.Tests
{
    /// <summary>
    /// 005's effects, each on a small bitmap made here, through the constructor and its demo notice.
    /// </summary>
    public class ImageEffectsTests
    {
        static Bitmap Make(int nWidth, int nHeight, Func<int, int, Color> pixel)
        {
            Bitmap bitmap = new Bitmap(nWidth, nHeight);
            for (int x = 0; x < nWidth; x++)
                for (int y = 0; y < nHeight; y++)
                    bitmap.SetPixel(x, y, pixel(x, y));
            return bitmap;
        }

        static Bitmap Flat(int nWidth, int nHeight, int r, int g, int b)
        {
            return Make(nWidth, nHeight, (x, y) => Color.FromArgb(r, g, b));
        }

        static ImageEffects Open(Bitmap bitmap)
        {
            return DemoNotice.PressOk(() => new ImageEffects(bitmap));
        }

        static void AssertRgb(int r, int g, int b, Color color)
        {
            Assert.Equal(new[] { r, g, b }, new int[] { color.R, color.G, color.B });
        }

        [Fact]
        public void GetPixelClampsOutOfRangeCoordinatesToTheNearestEdge()
        {
            Bitmap bitmap = Make(100, 50, (x, y) => Color.FromArgb(x, y, 0));
            ImageEffects effects = Open(bitmap);
            AssertRgb(0, 49, 0, effects.GetPixel(-3, 52));
            AssertRgb(99, 0, 0, effects.GetPixel(120, -1));
            AssertRgb(7, 8, 0, effects.GetPixel(7, 8));
        }

        [Fact]
        public void SetSourceMakesTheEffectsWorkOnTheGivenBitmap()
        {
            Bitmap first = Flat(2, 2, 1, 2, 3);
            Bitmap second = Flat(3, 1, 10, 20, 30);
            ImageEffects effects = Open(first);
            effects.SetSource(second);
            effects.Invert();
            Assert.Same(second, effects.GetSource());
            for (int x = 0; x < 3; x++)
                AssertRgb(245, 235, 225, second.GetPixel(x, 0));
            AssertRgb(1, 2, 3, first.GetPixel(1, 1));
        }

        [Fact]
        public void AntiNoiseReplacesAnOutlierByTheWindowMeanAndKeepsTheRest()
        {
            Bitmap bitmap = Make(3, 3, (x, y) => x == 1 && y == 1 ? Color.FromArgb(250, 250, 250) : Color.FromArgb(100, 100, 100));
            Open(bitmap).AntiNoise(1);
            // (8 * 100 + 250) / 9 = 116.67
            AssertRgb(116, 116, 116, bitmap.GetPixel(1, 1));
            AssertRgb(100, 100, 100, bitmap.GetPixel(0, 0));
            Bitmap flat = Flat(3, 3, 90, 90, 90);
            Open(flat).AntiNoise(1);
            AssertRgb(90, 90, 90, flat.GetPixel(1, 1));
        }

        [Fact]
        public void BlurAveragesTheEightNeighboursAndLeavesTheBorder()
        {
            int[] neighbours = { 0, 8, 16, 24, 32, 40, 48, 56 };
            int n = 0;
            Bitmap bitmap = Make(3, 3, (x, y) => x == 1 && y == 1 ? Color.FromArgb(200, 200, 200) : Color.FromArgb(neighbours[n], 0, neighbours[n++]));
            Color corner = bitmap.GetPixel(0, 0);
            Open(bitmap).Blur(1);
            AssertRgb(28, 0, 28, bitmap.GetPixel(1, 1));
            Assert.Equal(corner, bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void DiffuseOnlyMovesColoursFromNearbyPixels()
        {
            Color red = Color.FromArgb(255, 0, 0), blue = Color.FromArgb(0, 0, 255);
            Bitmap bitmap = Make(20, 10, (x, y) => x < 10 ? red : blue);
            Open(bitmap).Diffuse(1);
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 10; y++)
                {
                    Color color = bitmap.GetPixel(x, y);
                    Assert.True(color == red || color == blue);
                    if (x < 9)
                        Assert.Equal(red, color);
                }
        }

        [Fact]
        public void EmbossTakesHalfTheDifferenceToTheNeighbourInTheDirection()
        {
            Bitmap bitmap = Make(2, 1, (x, y) => x == 0 ? Color.FromArgb(100, 100, 100) : Color.FromArgb(50, 50, 50));
            Open(bitmap).Emboss(1, 2); // East
            AssertRgb(152, 152, 152, bitmap.GetPixel(0, 0)); // (255 - 50 + 100) / 2
            AssertRgb(127, 127, 127, bitmap.GetPixel(1, 0)); // clamped to itself
        }

        [Fact]
        public void FocalBWGreysOutsideTheCentralCircleOnly()
        {
            Bitmap bitmap = Flat(20, 20, 200, 100, 50);
            Open(bitmap).FocalBW();
            AssertRgb(117, 117, 117, bitmap.GetPixel(0, 0));
            AssertRgb(200, 100, 50, bitmap.GetPixel(10, 10));
        }

        [Fact]
        public void MonochromeGivesTheFirstColourStrictlyAboveTheLevel()
        {
            Bitmap bitmap = Make(2, 1, (x, y) => x == 0 ? Color.FromArgb(200, 200, 200) : Color.FromArgb(128, 128, 128));
            Open(bitmap).Monochrome(128, Color.White, Color.Black);
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void MosaicPaintsEachBlockWithItsSamplePixel()
        {
            Bitmap bitmap = Make(9, 9, (x, y) => Color.FromArgb(x * 20, y * 20, 0));
            Open(bitmap).Mosaic(0, 1);
            AssertRgb(60, 60, 0, bitmap.GetPixel(2, 2));
            AssertRgb(60, 60, 0, bitmap.GetPixel(4, 4));
            AssertRgb(120, 120, 0, bitmap.GetPixel(7, 5));
        }

        [Fact]
        public void GreyNoiseAddsOneBoundedOffsetToAllChannels()
        {
            Bitmap bitmap = Flat(10, 10, 100, 100, 100);
            Open(bitmap).Noise(0, 10);
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 10; y++)
                {
                    Color color = bitmap.GetPixel(x, y);
                    Assert.True(color.R == color.G && color.G == color.B);
                    Assert.InRange(color.R, 91, 109);
                }
        }

        [Fact]
        public void SharpenWeighsTheCornersAgainstEightTimesThePixel()
        {
            Bitmap bitmap = Make(3, 1, (x, y) => x == 0 ? Color.FromArgb(100, 100, 100) : Color.FromArgb(60, 60, 60));
            Open(bitmap).Sharpen();
            AssertRgb(120, 120, 120, bitmap.GetPixel(0, 0)); // (2 * 60 - 6 * 100) / -4
        }

        [Fact]
        public void SharpenEdgeChangesOnlyPixelsWhoseNeighbourhoodVariesEnough()
        {
            Bitmap bitmap = Make(3, 1, (x, y) => x == 0 ? Color.FromArgb(100, 100, 100) : Color.FromArgb(60, 60, 60));
            Open(bitmap).SharpenEdge(41);
            AssertRgb(100, 100, 100, bitmap.GetPixel(0, 0));
            Open(bitmap).SharpenEdge(40);
            AssertRgb(120, 120, 120, bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void MedianRemovesASinglePixelSpike()
        {
            Bitmap bitmap = Make(3, 3, (x, y) => x == 1 && y == 1 ? Color.FromArgb(255, 255, 255) : Color.FromArgb(10, 20, 30));
            Open(bitmap).Median(1);
            AssertRgb(10, 20, 30, bitmap.GetPixel(1, 1));
        }

        [Fact]
        public void BrightnessAddsPerChannelAndClamps()
        {
            Bitmap bitmap = Flat(1, 1, 100, 100, 100);
            Open(bitmap).Brightness(10, -120, 300);
            AssertRgb(110, 0, 255, bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void ContrastScalesAboutMidGrey()
        {
            Bitmap bitmap = Make(2, 1, (x, y) => x == 0 ? Color.FromArgb(0, 0, 0) : Color.FromArgb(255, 255, 255));
            Open(bitmap).Contrast(50);
            AssertRgb(63, 63, 63, bitmap.GetPixel(0, 0));
            AssertRgb(190, 190, 190, bitmap.GetPixel(1, 0));
        }

        [Fact]
        public void GammaMapsThroughThePowerCurveAndIgnoresTinyExponents()
        {
            Bitmap bitmap = Flat(1, 1, 128, 0, 255);
            ImageEffects effects = Open(bitmap);
            effects.Gamma(0.01);
            AssertRgb(128, 0, 255, bitmap.GetPixel(0, 0));
            effects.Gamma(2);
            AssertRgb(64, 0, 255, bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void HueMapsBrightnessOntoARampThroughTheColour()
        {
            Bitmap bitmap = Make(3, 1, (x, y) => Color.FromArgb(new[] { 0, 85, 255 }[x], new[] { 0, 85, 255 }[x], new[] { 0, 85, 255 }[x]));
            Open(bitmap).Hue(255, 0, 0);
            AssertRgb(0, 0, 0, bitmap.GetPixel(0, 0));
            AssertRgb(255, 0, 0, bitmap.GetPixel(1, 0));
            // The upper ramp is 256 - i long, so entry 255 stops one step short of white.
            AssertRgb(255, 253, 253, bitmap.GetPixel(2, 0));
        }

        [Fact]
        public void DesaturateUsesLuminanceWeights()
        {
            Bitmap bitmap = Flat(1, 1, 200, 100, 50);
            Open(bitmap).Desaturate();
            AssertRgb(117, 117, 117, bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void InvertSubtractsEachChannelFrom255()
        {
            Bitmap bitmap = Flat(1, 1, 10, 20, 30);
            Open(bitmap).Invert();
            AssertRgb(245, 235, 225, bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void LightnessScalesByPercentAndSkipsNegativeValues()
        {
            Bitmap bitmap = Flat(1, 1, 100, 100, 200);
            ImageEffects effects = Open(bitmap);
            effects.Lightness(-1, 100, 100);
            AssertRgb(100, 100, 200, bitmap.GetPixel(0, 0));
            effects.Lightness(50, 100, 200);
            AssertRgb(50, 100, 255, bitmap.GetPixel(0, 0));
        }

        [Fact]
        public void RedGreenAndBlueEachShiftTheirOwnChannelOnly()
        {
            Bitmap bitmap = Flat(1, 1, 100, 100, 100);
            ImageEffects effects = Open(bitmap);
            effects.Red(30);
            AssertRgb(130, 100, 100, bitmap.GetPixel(0, 0));
            effects.Green(-120);
            AssertRgb(130, 0, 100, bitmap.GetPixel(0, 0));
            effects.Blue(200);
            AssertRgb(130, 0, 255, bitmap.GetPixel(0, 0));
        }
    }
}
