namespace Taltatec.Vanguard.CRS.BusinessEntities.Scanning
{
    /// <summary>
    /// The capabilities of a registered scanner, as the CRS keeps them.
    /// </summary>
    public class CrsScannerCapabilities
    {
        public int ScannerId { get; set; }

        public bool HardwareAutoDeskew { get; set; }

        public bool HardwareRemoveBlackBorder { get; set; }

        public bool DriverRemovePunchHole { get; set; }
    }
}
