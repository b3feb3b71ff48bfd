/*
 * Runs one image effect from the command line. The input file is loaded and wrapped in a new
 * Bitmap, and an ImageEffects instance works on that bitmap. The effect name, matched exactly and
 * case-sensitively, picks one call, and GetSource then gives the bitmap that is saved as PNG. The
 * exit code is 1 for too few arguments or an unknown name, and 0 after a save.
 */
using System;
using System.Drawing;
using Alleza.Net.ImageEffects;

namespace ImageEffectsExample
{
    /// <summary>
    /// Opens an image, applies the effect named on the command line and saves the result as PNG.
    /// Usage: ImageEffectsExample.exe input output effect [value]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ImageEffectsExample.exe input output effect [value]");
                return 1;
            }
            Bitmap bitmap = new Bitmap(Image.FromFile(args[0]));
            // The optional fourth argument defaults to 1. A non-numeric value makes
            // Convert.ToInt32 throw FormatException before any effect runs.
            int nValue = args.Length > 3 ? Convert.ToInt32(args[3]) : 1;
            ImageEffects effects = new ImageEffects(bitmap);
            switch (args[2])
            {
                case "AntiNoise": effects.AntiNoise(nValue); break;
                case "Blur": effects.Blur(nValue); break;
                case "Diffuse": effects.Diffuse(nValue); break;
                case "Emboss": effects.Emboss(nValue, 0); break;
                case "FocalBW": effects.FocalBW(); break;
                case "Monochrome": effects.Monochrome(nValue, Color.White, Color.Black); break;
                case "Mosaic": effects.Mosaic(0, nValue); break;
                case "Noise": effects.Noise(0, nValue); break;
                case "Sharpen": effects.Sharpen(); break;
                case "SharpenEdge": effects.SharpenEdge(nValue); break;
                case "Median": effects.Median(nValue); break;
                // The one value is used for all three channels, and Lightness below does the same.
                case "Brightness": effects.Brightness(nValue, nValue, nValue); break;
                case "Contrast": effects.Contrast(nValue); break;
                // The value is read as hundredths of the exponent, so 150 gives Gamma(1.5) and 100
                // gives 1.0.
                case "Gamma": effects.Gamma(nValue / 100.0); break;
                case "Desaturate": effects.Desaturate(); break;
                case "Invert": effects.Invert(); break;
                case "Lightness": effects.Lightness(nValue, nValue, nValue); break;
                case "Red": effects.Red(nValue); break;
                case "Green": effects.Green(nValue); break;
                case "Blue": effects.Blue(nValue); break;
                default:
                    Console.Error.WriteLine("unknown effect: " + args[2]);
                    return 1;
            }
            // The output is always written as PNG, whatever extension args[1] has.
            effects.GetSource().Save(args[1], System.Drawing.Imaging.ImageFormat.Png);
            return 0;
        }
    }
}
