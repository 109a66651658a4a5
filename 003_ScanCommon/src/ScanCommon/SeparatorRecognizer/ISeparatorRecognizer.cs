using System.Drawing;

namespace Taltatec.Vanguard.ScanCommon.SeparatorRecognizer
{
    /// <summary>
    /// Tells where a document starts.
    /// </summary>
    public interface ISeparatorRecognizer
    {
        /// <summary>The text of the page's barcode, empty when it has none.</summary>
        string DetectDocumentNumber(Bitmap image);

        /// <summary>Whether the page is a separator sheet.</summary>
        bool IsSeparator(Bitmap image);

        /// <summary>Whether the page carries a separation label.</summary>
        bool IsSeparatorLabel(Bitmap image);
    }
}
