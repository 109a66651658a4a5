/*
 * Stores bitmaps as PNG bytes and reads them back, so pages can be kept in memory at a smaller
 * size without losing pixels.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Taltatec.Vanguard.Infrastructure.Compression
{
    /// <summary>
    /// Lossless (PNG) bitmap compression.
    /// </summary>
    public class ImageCompressionService : IImageCompressionService
    {
        public byte[] Compress(Bitmap image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                // ToArray returns a copy of the written bytes, so the array stays valid after the
                // stream is disposed.
                return stream.ToArray();
            }
        }

        public Bitmap Decompress(byte[] data)
        {
            // The stream is not disposed here because a Bitmap built from a stream needs that
            // stream for its whole lifetime.
            return new Bitmap(new MemoryStream(data));
        }
    }
}
