/*
 * A queue of page images kept as PNG bytes, to hold scanned pages with less memory. Each Peek and
 * each enumeration step decompresses a new Bitmap that the caller owns, and Dequeue drops the head
 * without returning it. Add exists so the queue can be filled with collection initializers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Taltatec.Vanguard.Infrastructure;
using Taltatec.Vanguard.Infrastructure.Compression;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// A queue of pages kept compressed; each Peek gives a new bitmap.
    /// </summary>
    public class CompressedBitmapQueue : IEnumerable<Bitmap>
    {
        private readonly Queue<byte[]> _images = new Queue<byte[]>();
        /// <summary>
        /// Resolved when the object is created, so ServiceProvider.SetContainer must have been
        /// called with a container that can supply this service.
        /// </summary>
        private readonly IImageCompressionService _compressionService = ServiceProvider.GetService<IImageCompressionService>();

        public int Count => _images.Count;

        public void Enqueue(Bitmap image) => _images.Enqueue(_compressionService.Compress(image));

        public void Add(Bitmap image) => Enqueue(image);

        /// <summary>
        /// Throws InvalidOperationException when the queue is empty; repeated calls give separate
        /// bitmaps for the same page.
        /// </summary>
        public Bitmap Peek() => _compressionService.Decompress(_images.Peek());

        public void Dequeue() => _images.Dequeue();

        public void Clear() => _images.Clear();

        /// <summary>
        /// Decompresses lazily, one bitmap for each step, in queue order.
        /// </summary>
        public IEnumerator<Bitmap> GetEnumerator() => _images.Select(_compressionService.Decompress).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
