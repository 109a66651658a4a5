using System.Drawing;

namespace Taltatec.Vanguard.ScanCommon.ScanManager
{
    public class ProcessedImageEventArgs : System.EventArgs
    {
        /// <summary>
        /// The raiser may dispose the bitmap once the handlers return, so a handler that keeps the
        /// image must copy it.
        /// </summary>
        public Bitmap Image { get; set; }
    }
}
