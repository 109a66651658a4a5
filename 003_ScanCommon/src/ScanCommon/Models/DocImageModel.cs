using Taltatec.Vanguard.ScanCommon.Helpers;

namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// One document: its number and a compressed copy of each of its pages.
    /// </summary>
    public class DocImageModel
    {
        public string DocumentNumber { get; set; }

        public CompressedBitmapQueue PagesCollection { get; } = new CompressedBitmapQueue();
    }
}
