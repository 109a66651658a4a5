/*
 * Root of the configuration file: the service connection, the known scanners and three sections of
 * driver window titles.
 */
using System.Collections.Generic;

namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// The scanner configuration file shared by ScanService and ScanModule.
    /// </summary>
    public class ScannerConfiguration
    {
        public ScannerServiceConfiguration ServiceConfiguration { get; set; } = new ScannerServiceConfiguration();

        public List<Scanner> Scanners { get; set; } = new List<Scanner>();

        /// <summary>
        /// These three sections have no initializer, so a file without them leaves them null.
        /// </summary>
        public WindowsConfiguration WindowTitles { get; set; }

        public WindowsConfiguration NoPaperStopWindowTitles { get; set; }

        public WindowsConfiguration NoPaperRetryWindowTitles { get; set; }
    }

    public class WindowsConfiguration
    {
        /// <summary>
        /// May also be null; WindowHelper treats a null list as nothing to do.
        /// </summary>
        public List<Window> Windows { get; set; }
    }
}
