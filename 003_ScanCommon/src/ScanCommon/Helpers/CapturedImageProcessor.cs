/*
 * Page clean-up operations on scanned bitmaps. Each one reads the page into a 24 bpp byte array
 * with ReadPixels and marks dark pixels with Dark, which compares the channel sum against a
 * threshold. It then changes the bytes and builds a new bitmap of the same size and resolution
 * through WritePixels or NewPage; the input bitmap is only read. Despeckle and RemoveHolePunch
 * share the flood fill in WhitenComponents and differ only in which dark components they whiten.
 * SkipBlankPage measures how well the page's dark mask compresses instead of changing pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Taltatec.Vanguard.Infrastructure.Compression;
using Taltatec.Vanguard.ScanCommon.ExtImgDllWrapper;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Page clean-up on the pixels of 24 bpp copies of the pages.
    /// </summary>
    public class CapturedImageProcessor : IImagePostProcessor
    {
        /// <summary>
        /// A pixel is dark when the average of its blue, green and red values is below 128, that
        /// is, when their sum is below 384.
        /// </summary>
        private const int DarkThreshold = 128;
        /// <summary>
        /// Dark components of 1 to 4 connected pixels count as specks.
        /// </summary>
        private const int MaxSpeckPixels = 4;
        /// <summary>
        /// Deskew tries angles from -15 to +15 degrees in 0.2 degree steps, 151 angles in all.
        /// </summary>
        private const double MaxSkewDegrees = 15;
        private const double SkewStepDegrees = 0.2;
        /// <summary>
        /// Caps the dark pixels projected per angle: with 50000 dark pixels the step is 2 and 25000
        /// are used, so fewer than 40000 are ever sampled.
        /// </summary>
        private const int MaxSkewSamples = 20000;

        private readonly IStreamCompressionService _compressionService;

        public CapturedImageProcessor(IStreamCompressionService compressionService)
        {
            _compressionService = compressionService;
        }

        /// <summary>
        /// Returns true when the packed dark-pixel mask, compressed by the stream compression
        /// service, is shorter than bytes. A page with few dark pixels is mostly zero bits and
        /// compresses to very little.
        /// </summary>
        public bool SkipBlankPage(Bitmap image, int bytes)
        {
            var dark = Dark(ReadPixels(image, out var stride), stride, image.Width, image.Height, DarkThreshold);
            // One bit per pixel, rounded up: 10001 pixels need 1251 bytes.
            var bits = new byte[(dark.Length + 7) / 8];
            for (var i = 0; i < dark.Length; i++)
            {
                if (dark[i])
                {
                    // Pixel i goes to byte i / 8 at bit i % 8, lowest bit first; pixel 10 sets bit
                    // 2 of byte 1.
                    bits[i >> 3] |= (byte)(1 << (i & 7));
                }
            }

            return _compressionService.Compress(bits).Length < bytes;
        }

        public Bitmap Deskew(Bitmap image)
        {
            int width = image.Width, height = image.Height;
            var dark = Dark(ReadPixels(image, out var stride), stride, width, height, DarkThreshold);
            // Pixel indices are row * width + column.
            var points = Enumerable.Range(0, dark.Length).Where(i => dark[i]).ToList();
            var step = Math.Max(1, points.Count / MaxSkewSamples);
            double bestAngle = 0, bestScore = -1;
            // The small tolerance keeps accumulated floating-point error from skipping the +15
            // degree end point.
            for (var angle = -MaxSkewDegrees; angle <= MaxSkewDegrees + 1e-9; angle += SkewStepDegrees)
            {
                // For each angle, each sampled dark pixel is projected onto the rotated vertical
                // axis (row * cos - column * sin) and counted in a histogram of rows. The sum of
                // squared counts is highest when text lines fall into few rows, that is, when the
                // angle matches the skew.
                double sin = Math.Sin(angle * Math.PI / 180), cos = Math.Cos(angle * Math.PI / 180), score = 0;
                // Within plus or minus 15 degrees, the projection lies between about -0.26 * width
                // and height + 0.26 * width; adding width as an offset keeps every index inside an
                // array of height + 2 * width + 2 entries.
                var rows = new int[height + 2 * width + 2];
                for (var i = 0; i < points.Count; i += step)
                {
                    rows[(int)Math.Round(points[i] / width * cos - points[i] % width * sin) + width]++;
                }

                foreach (var count in rows)
                {
                    score += (double)count * count;
                }

                // bestScore starts at -1, so the first angle tried is always taken; an angle
                // replaces the current best only with a strictly higher score.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestAngle = angle;
                }
            }

            // Rotates by the opposite of the detected angle around the page centre onto a white
            // page of the same size; corners that turn out of the frame are lost, and uncovered
            // areas stay white.
            var result = NewPage(image);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.Clear(Color.White);
                graphics.TranslateTransform(width / 2f, height / 2f);
                graphics.RotateTransform((float)-bestAngle);
                graphics.TranslateTransform(-width / 2f, -height / 2f);
                graphics.DrawImage(image, 0, 0, width, height);
            }

            return result;
        }

        public Bitmap RemoveBlackBorder(Bitmap image, BorderRemovalSettings settings)
        {
            int width = image.Width, height = image.Height;
            var pixels = ReadPixels(image, out var stride);
            // Darkness here uses the configured BlackThreshold instead of DarkThreshold.
            var dark = Dark(pixels, stride, width, height, settings.BlackThreshold);
            int top = 0, bottom = height, left = 0, right = width;
            // A row counts as border when its dark share reaches BlackPercent: with width 1000 and
            // 90 percent, it needs at least 900 dark pixels.
            Func<int, bool> blackRow = y => Enumerable.Range(0, width).Count(x => dark[y * width + x]) * 100 >= settings.BlackPercent * width;
            while (top < bottom && blackRow(top)) top++;
            while (bottom > top && blackRow(bottom - 1)) bottom--;
            // Columns are trimmed only after the rows, and each column's share is measured over
            // the remaining rows. If every row was trimmed, that height is 0, so every column also
            // counts as border and the whole page is whitened.
            Func<int, bool> blackColumn = x => Enumerable.Range(top, bottom - top).Count(y => dark[y * width + x]) * 100 >= settings.BlackPercent * (bottom - top);
            while (left < right && blackColumn(left)) left++;
            while (right > left && blackColumn(right - 1)) right--;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    // Everything outside the kept box top..bottom-1 by left..right-1 is set to
                    // white; pixels inside keep their values.
                    if (y < top || y >= bottom || x < left || x >= right)
                    {
                        Whiten(pixels, stride, y * width + x, width);
                    }
                }
            }

            return WritePixels(pixels, stride, image);
        }

        public Bitmap Despeckle(Bitmap image)
        {
            // Whitens each 8-connected dark component of at most MaxSpeckPixels pixels.
            return WhitenComponents(image, (component, width, height) => component.Count <= MaxSpeckPixels);
        }

        public Bitmap Invert(Bitmap image)
        {
            var pixels = ReadPixels(image, out var stride);
            // Every byte is inverted, including row padding, which WritePixels does not copy.
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (byte)(255 - pixels[i]);
            }

            return WritePixels(pixels, stride, image);
        }

        /// <summary>Whitens dark round blobs (holes scanned on a black background) near the edges of the page.</summary>
        public Bitmap RemoveHolePunch(Bitmap image)
        {
            // The predicate gets one component as pixel indices, plus the page size, and decides
            // from its bounding box.
            return WhitenComponents(image, (component, width, height) =>
            {
                int minX = component.Min(p => p % width), maxX = component.Max(p => p % width);
                int minY = component.Min(p => p / width), maxY = component.Max(p => p / width);
                // Sizes are relative to the shorter page side with integer division: for 2480 by
                // 3508 pixels, the box width must be 24 to 248 and the margin is 310.
                int boxWidth = maxX - minX + 1, boxHeight = maxY - minY + 1, size = Math.Min(width, height), margin = size / 8;
                // A candidate must be nearly square, with sides differing by at most a quarter of
                // the longer one. It must fill at least 60 percent of its box, which a filled
                // circle does at about 78.5 percent, and it must reach into the outer margin on
                // some side.
                return boxWidth >= size / 100 && boxWidth <= size / 10
                    && Math.Abs(boxWidth - boxHeight) * 4 <= Math.Max(boxWidth, boxHeight)
                    && component.Count >= 0.6 * boxWidth * boxHeight
                    && (minX < margin || maxX >= width - margin || minY < margin || maxY >= height - margin);
            });
        }

        /// <summary>A 24 bpp copy of the pixels, rows <paramref name="stride"/> bytes apart, in blue, green, red order.</summary>
        internal static byte[] ReadPixels(Bitmap image, out int stride)
        {
            // Locking with Format24bppRgb converts any source pixel format to 3 bytes per pixel;
            // each row is padded to a multiple of 4 bytes, so a width of 101 gives a stride of 304
            // rather than 303.
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            stride = data.Stride;
            var pixels = new byte[stride * image.Height];
            // Copies the locked buffer into a managed array so that the bitmap can be unlocked
            // right away and all later work runs on plain bytes.
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            image.UnlockBits(data);
            return pixels;
        }

        private static Bitmap WritePixels(byte[] pixels, int stride, Bitmap template)
        {
            var result = NewPage(template);
            var data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (var y = 0; y < result.Height; y++)
            {
                // Copies row by row, and only width * 3 bytes per row, so the padding bytes of the
                // source array are skipped.
                Marshal.Copy(pixels, y * stride, data.Scan0 + y * data.Stride, result.Width * 3);
            }

            result.UnlockBits(data);
            return result;
        }

        private static Bitmap NewPage(Bitmap template)
        {
            var page = new Bitmap(template.Width, template.Height, PixelFormat.Format24bppRgb);
            // The resolution is copied only when both values are positive, so the page keeps its
            // DPI; otherwise the new bitmap's default is used.
            if (template.HorizontalResolution > 0 && template.VerticalResolution > 0)
            {
                page.SetResolution(template.HorizontalResolution, template.VerticalResolution);
            }

            return page;
        }

        private static bool[] Dark(byte[] pixels, int stride, int width, int height, int threshold)
        {
            var dark = new bool[width * height];
            for (var i = 0; i < dark.Length; i++)
            {
                // Turns a pixel index into a byte offset: with width 100 and stride 300, index 205
                // is row 2, column 5, offset 615.
                var offset = i / width * stride + i % width * 3;
                // The channels are summed and compared with threshold * 3, which avoids a
                // division.
                dark[i] = pixels[offset] + pixels[offset + 1] + pixels[offset + 2] < threshold * 3;
            }

            return dark;
        }

        private static void Whiten(byte[] pixels, int stride, int index, int width)
        {
            var offset = index / width * stride + index % width * 3;
            // Sets blue, green and red to 255, which is white.
            pixels[offset] = pixels[offset + 1] = pixels[offset + 2] = 255;
        }

        /// <summary>
        /// Finds every 8-connected dark component with an explicit stack instead of recursion, so
        /// large components cannot overflow the call stack. select is asked about each component
        /// and decides whether to whiten it. Whitening changes only the pixel bytes and not the
        /// dark mask, so components found later are detected as they appeared in the input.
        /// </summary>
        private static Bitmap WhitenComponents(Bitmap image, Func<List<int>, int, int, bool> select)
        {
            int width = image.Width, height = image.Height;
            var pixels = ReadPixels(image, out var stride);
            var dark = Dark(pixels, stride, width, height, DarkThreshold);
            var seen = new bool[dark.Length];
            var stack = new Stack<int>();
            for (var start = 0; start < dark.Length; start++)
            {
                if (!dark[start] || seen[start])
                {
                    continue;
                }

                var component = new List<int>();
                // A pixel is marked when it is pushed, not when it is popped, so each pixel enters
                // the stack at most once.
                seen[start] = true;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    var p = stack.Pop();
                    component.Add(p);
                    for (var dy = -1; dy <= 1; dy++)
                    {
                        for (var dx = -1; dx <= 1; dx++)
                        {
                            int x = p % width + dx, y = p / width + dy, n = y * width + x;
                            // The bounds test comes first and short-circuits, so n is used as an
                            // index only for neighbours inside the page; this also stops
                            // wrap-around between the left and right edges.
                            if (x >= 0 && x < width && y >= 0 && y < height && dark[n] && !seen[n])
                            {
                                seen[n] = true;
                                stack.Push(n);
                            }
                        }
                    }
                }

                // select gets the component's pixel indices and the page width and height.
                if (select(component, width, height))
                {
                    component.ForEach(p => Whiten(pixels, stride, p, width));
                }
            }

            return WritePixels(pixels, stride, image);
        }
    }
}
