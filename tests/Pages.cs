/*
 * Builds synthetic scan pages and lays them out as a scanner's feeder folder for the tests. Page
 * draws a white 600×800 bitmap, fills it with pseudo-random black rectangles as text, and can add
 * a Code 128 barcode near the top. Feeder wipes and recreates the folder for a scanner under the
 * test base directory, then saves the sheets in it as numbered PNGs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace Taltatec.Vanguard.Scan.Tests
{
    /// <summary>Made pages: white, with rows of black "words", a Code 128 barcode on top.</summary>
    public static class Pages
    {
        public static Bitmap Page(string barcode = null, bool text = true)
        {
            var page = new Bitmap(600, 800, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.White);
                // The seed is the page width (600), so every page with text gets the same
                // rectangle pattern and test runs repeat exactly.
                var random = new Random(page.Width);
                // With text false the loop never runs and the page stays blank, which lets tests
                // exercise blank page dropping.
                for (var y = 160; text && y < 760; y += 16)
                {
                    for (var x = 60; x < 540; x += random.Next(8, 30))
                    {
                        graphics.FillRectangle(Brushes.Black, x, y + random.Next(4), random.Next(3, 25), random.Next(3, 12));
                    }
                }

                if (barcode != null)
                {
                    var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 300, Height = 80 } };
                    using (var code = writer.Write(barcode))
                    {
                        graphics.DrawImage(code, 150, 40, code.Width, code.Height);
                    }
                }
            }

            return page;
        }

        /// <summary>A scanner folder of the scanner stand-in, with these sheets.</summary>
        public static string Feeder(string scanner, params Bitmap[] sheets)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scanners", scanner);
            // Sheets from an earlier test would otherwise stay in the folder and be scanned too.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            for (var i = 0; i < sheets.Length; i++)
            {
                // Names are zero-padded to three digits (000.png, 001.png, …), so sorting them by
                // name keeps the array order for up to 1000 sheets.
                sheets[i].Save(Path.Combine(folder, $"{i:D3}.png"), ImageFormat.Png);
            }

            return folder;
        }
    }
}
