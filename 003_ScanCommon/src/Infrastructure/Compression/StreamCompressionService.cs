/*
 * Compresses a byte array with GZip into a new array; the input is not changed.
 */
using System.IO;
using System.IO.Compression;

namespace Taltatec.Vanguard.Infrastructure.Compression
{
    /// <summary>
    /// GZip compression.
    /// </summary>
    public class StreamCompressionService : IStreamCompressionService
    {
        public byte[] Compress(byte[] data)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }

            // The array is read only after the GZipStream has been disposed, because disposing
            // writes the final block and footer; reading earlier would give truncated output.
            return output.ToArray();
        }
    }
}
