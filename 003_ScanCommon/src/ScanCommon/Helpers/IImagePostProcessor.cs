using System.Drawing;
using Taltatec.Vanguard.ScanCommon.ExtImgDllWrapper;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Cleans up the acquired pages; each operation returns a new bitmap.
    /// </summary>
    public interface IImagePostProcessor
    {
        /// <summary>Whether the page is blank: its compressed size is below <paramref name="bytes"/>.</summary>
        bool SkipBlankPage(Bitmap image, int bytes);

        Bitmap Deskew(Bitmap image);

        Bitmap RemoveBlackBorder(Bitmap image, BorderRemovalSettings settings);

        Bitmap Despeckle(Bitmap image);

        Bitmap Invert(Bitmap image);

        Bitmap RemoveHolePunch(Bitmap image);
    }
}
