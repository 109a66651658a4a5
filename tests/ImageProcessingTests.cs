using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Taltatec.Vanguard.ScanCommon.ExtImgDllWrapper;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.SeparatorRecognizer;
using Taltatec.Vanguard.ScanModule.IoC;
using Xunit;

namespace Taltatec.Vanguard.Scan.Tests
{
    public class ImageProcessingTests
    {
        private readonly IImagePostProcessor _processor;

        public ImageProcessingTests()
        {
            // xUnit creates a new instance for each test, so the container is configured again
            // before every test.
            DependencyInjection.Configure();
            _processor = DependencyInjection.Resolve<IImagePostProcessor>();
        }

        [Fact]
        public void DeskewLevelsASkewedLine()
        {
            // The 3 px line drops 300 * tan 6° ≈ 31.5 px, so it darkens about 34 rows. Once level
            // it should darken only 1 to 6 rows.
            var page = Blank(400, 300, g => g.DrawLine(new Pen(Color.Black, 3), 50, 100, 350, 100 + (float)(300 * Math.Tan(6 * Math.PI / 180))));
            Assert.InRange(DarkRows(page), 30, 50);
            Assert.InRange(DarkRows(_processor.Deskew(page)), 1, 6);
        }

        [Fact]
        public void RemoveBlackBorderWhitensTheFrameOnly()
        {
            // The frame is 20 px wide at the sides and 25 px at the top and bottom. The 50x10
            // block inside it gives the 500 dark pixels that must survive.
            var page = Blank(300, 300, g =>
            {
                g.FillRectangle(Brushes.Black, 0, 0, 300, 300);
                g.FillRectangle(Brushes.White, 20, 25, 260, 250);
                g.FillRectangle(Brushes.Black, 100, 100, 50, 10);
            });
            // Frame rows and columns are 100% black. Inner rows are at most 90 of 300 (30%), so at
            // 80% only the frame counts as border.
            var result = _processor.RemoveBlackBorder(page, new BorderRemovalSettings { BlackThreshold = 64, BlackPercent = 80 });
            Assert.Equal(500, Dark(result, new Rectangle(0, 0, 300, 300)));
        }

        [Fact]
        public void DespeckleRemovesSpecksAndKeepsText()
        {
            var page = Blank(200, 200, g =>
            {
                // The 40x3 bar (120 pixels) stands for text. The 1x1 and 2x2 dots are specks and
                // must go.
                g.FillRectangle(Brushes.Black, 50, 50, 40, 3);
                g.FillRectangle(Brushes.Black, 150, 150, 1, 1);
                g.FillRectangle(Brushes.Black, 20, 150, 2, 2);
            });
            var result = _processor.Despeckle(page);
            Assert.Equal(120, Dark(result, new Rectangle(0, 0, 200, 200)));
        }

        [Fact]
        public void InvertSwapsBlackAndWhite()
        {
            // The left half is 5x10 black, so after inverting the right half has 50 dark pixels
            // and the left half none.
            var result = _processor.Invert(Blank(10, 10, g => g.FillRectangle(Brushes.Black, 0, 0, 5, 10)));
            Assert.Equal(50, Dark(result, new Rectangle(5, 0, 5, 10)));
            Assert.Equal(0, Dark(result, new Rectangle(0, 0, 5, 10)));
        }

        [Fact]
        public void RemoveHolePunchWhitensHolesNearTheEdgeOnly()
        {
            var page = Blank(400, 500, g =>
            {
                // The first two holes lie within 50 px of the left edge. The third lies in the
                // page and must keep its pixels.
                g.FillEllipse(Brushes.Black, 10, 100, 24, 24);
                g.FillEllipse(Brushes.Black, 10, 350, 24, 24);
                g.FillEllipse(Brushes.Black, 200, 250, 24, 24);
            });
            var result = _processor.RemoveHolePunch(page);
            Assert.Equal(0, Dark(result, new Rectangle(0, 0, 50, 500)));
            // The interior hole is compared with the input rather than a fixed count, since its
            // pixel count depends on how GDI+ fills the ellipse.
            Assert.Equal(Dark(page, new Rectangle(200, 250, 24, 24)), Dark(result, new Rectangle(200, 250, 24, 24)));
        }

        [Fact]
        public void OnlyABlankPageIsSkipped()
        {
            // A page without text or barcode is pure white.
            Assert.True(_processor.SkipBlankPage(Pages.Page(text: false), 1024));
            Assert.False(_processor.SkipBlankPage(Pages.Page(), 1024));
        }

        [Fact]
        public void BarcodesTellDocumentsSeparatorsAndLabels()
        {
            var recognizer = DependencyInjection.Resolve<ISeparatorRecognizer>();
            Assert.Equal("DOC-7", recognizer.DetectDocumentNumber(Pages.Page("DOC-7")));
            // A page without a barcode gives an empty string, not null.
            Assert.Equal(string.Empty, recognizer.DetectDocumentNumber(Pages.Page()));
            Assert.True(recognizer.IsSeparator(Pages.Page("SEPARATOR")));
            Assert.False(recognizer.IsSeparator(Pages.Page("LABEL-1")));
            Assert.True(recognizer.IsSeparatorLabel(Pages.Page("LABEL-1")));
            Assert.False(recognizer.IsSeparatorLabel(Pages.Page()));
        }

        [Fact]
        public void TiffHoldsEveryPageAndTheQueueKeepsThePixels()
        {
            var queue = new CompressedBitmapQueue();
            queue.Enqueue(Pages.Page());
            // The sizes differ from one another, so the TIFF check shows that each page keeps its
            // own size.
            queue.Enqueue(Blank(200, 100, g => { }));
            queue.Enqueue(Blank(300, 50, g => { }));
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, TiffHelper.CreateMultiTiff(queue));
            using (var tiff = Tiff.Open(path, "r"))
            {
                var sizes = Enumerable.Range(0, tiff.NumberOfDirectories()).Select(i =>
                {
                    tiff.SetDirectory((short)i);
                    return (tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
                });
                Assert.Equal(new[] { (600, 800), (200, 100), (300, 50) }, sizes.ToArray());
            }

            var original = Pages.Page();
            var copy = queue.Peek();
            // Every pixel of the 600x800 page must come back unchanged from the compressed queue.
            Assert.True(Enumerable.Range(0, 600 * 800).All(i => original.GetPixel(i % 600, i / 600) == copy.GetPixel(i % 600, i / 600)));
            // Peek leaves the page in the queue, so only this Dequeue brings the count from 3 to
            // 2.
            queue.Dequeue();
            Assert.Equal(2, queue.Count);
        }

        private static Bitmap Blank(int width, int height, Action<Graphics> draw)
        {
            var page = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.White);
                draw(graphics);
            }

            return page;
        }

        /// <summary>
        /// A pixel counts as dark when its brightness is below 0.5, so grey edge pixels may count
        /// or not.
        /// </summary>
        private static int Dark(Bitmap image, Rectangle area) =>
            Enumerable.Range(area.Left, area.Width).Sum(x => Enumerable.Range(area.Top, area.Height).Count(y => image.GetPixel(x, y).GetBrightness() < 0.5));

        /// <summary>
        /// Counts the rows that hold at least one dark pixel.
        /// </summary>
        private static int DarkRows(Bitmap image) =>
            Enumerable.Range(0, image.Height).Count(y => Dark(image, new Rectangle(0, y, image.Width, 1)) > 0);
    }
}
