/*
 * Event data carrying the scanner whose status changed.
 */
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanCommon.EventArgs
{
    public class ScannerStatusChangedEventArgs : System.EventArgs
    {
        public Scanner Scanner { get; set; }
    }
}
