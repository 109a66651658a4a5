using Taltatec.Vanguard.CRS.BusinessEntities.Capturing;

namespace Taltatec.Vanguard.CRS.BusinessEntities.Scanning
{
    /// <summary>
    /// The scan settings of a scanner profile.
    /// </summary>
    public class ScannerConfigurationSettings
    {
        public ScannerSettings ScannerSettings { get; set; }

        public ImageProcessingSettings ImageProcessingSettings { get; set; }

        public DocumentSeparationSettings DocumentSeparationSettings { get; set; }
    }
}
