/*
 * Packs a sequence of bitmaps into one multi-page, LZW-compressed RGB TIFF built in memory and
 * returns its bytes. Each page is written as its own TIFF directory made of a single strip, row by
 * row from the pixel buffer that CapturedImageProcessor.ReadPixels returns. Every page is disposed
 * once it has been written, so the caller hands over ownership of the bitmaps.
 */
using System.Collections.Generic;
using System.IO;
using BitMiracle.LibTiff.Classic;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Writes pages into one multi-page TIFF (LibTiff.NET: libgdiplus cannot add pages to a TIFF).
    /// </summary>
    public static class TiffHelper
    {
        public static byte[] CreateMultiTiff(IEnumerable<System.Drawing.Bitmap> pages)
        {
            var stream = new MemoryStream();
            using (var tiff = Tiff.ClientOpen("document.tif", "w", stream, new TiffStream()))
            {
                foreach (var page in pages)
                {
                    // Disposes each bitmap right after its page is written, even if a later page
                    // fails, so callers must not use the pages afterwards.
                    using (page)
                    {
                        // Stride is the byte length of one buffer row and can be larger than Width
                        // * 3 because of padding; indexing by y * stride skips that padding.
                        var pixels = CapturedImageProcessor.ReadPixels(page, out var stride);
                        tiff.SetField(TiffTag.IMAGEWIDTH, page.Width);
                        tiff.SetField(TiffTag.IMAGELENGTH, page.Height);
                        tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                        tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                        tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                        tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                        tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                        // The strip holds every row, so the whole page is stored as one strip.
                        tiff.SetField(TiffTag.ROWSPERSTRIP, page.Height);
                        tiff.SetField(TiffTag.XRESOLUTION, page.HorizontalResolution);
                        tiff.SetField(TiffTag.YRESOLUTION, page.VerticalResolution);
                        tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                        tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                        var row = new byte[page.Width * 3];
                        for (var y = 0; y < page.Height; y++)
                        {
                            for (var x = 0; x < row.Length; x += 3)
                            {
                                // Reverses the three bytes of each pixel: source bytes 10, 20, 30
                                // are written as 30, 20, 10, which turns a blue-green-red layout
                                // into the red-green-blue order that PHOTOMETRIC RGB declares.
                                row[x] = pixels[y * stride + x + 2];
                                row[x + 1] = pixels[y * stride + x + 1];
                                row[x + 2] = pixels[y * stride + x];
                            }

                            tiff.WriteScanline(row, y);
                        }

                        // Closes this page's directory, so the SetField calls for the next page
                        // start a new page.
                        tiff.WriteDirectory();
                    }
                }
            }

            // Read only after the using block has disposed the Tiff, which completes the writing
            // of the last page.
            return stream.ToArray();
        }
    }
}
