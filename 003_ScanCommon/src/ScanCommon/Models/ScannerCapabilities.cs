namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// What the scanner or its driver already does to the pages.
    /// </summary>
    public class ScannerCapabilities
    {
        public bool HardwareAutoDeskew { get; set; }

        public bool HardwareRemoveBlackBorder { get; set; }

        public bool DriverRemovePunchHole { get; set; }
    }

    /// <summary>
    /// Capabilities set in the configuration in place of the scanner's own (null: the scanner's).
    /// </summary>
    public class ScannerCapabilitiesOverrideSettings
    {
        public bool? HardwareAutoDeskew { get; set; }

        public bool? HardwareRemoveBlackBorder { get; set; }

        public bool? DriverRemovePunchHole { get; set; }
    }
}
