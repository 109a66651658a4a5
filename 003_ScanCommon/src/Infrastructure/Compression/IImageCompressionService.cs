using System.Drawing;

namespace Taltatec.Vanguard.Infrastructure.Compression
{
    /// <summary>
    /// Keeps bitmaps compressed without loss.
    /// </summary>
    public interface IImageCompressionService
    {
        byte[] Compress(Bitmap image);

        Bitmap Decompress(byte[] data);
    }
}
