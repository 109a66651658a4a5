/*
 * Plain settings types of a scan profile: blank-page dropping with its size criterion, on/off
 * switches for each image clean-up step, and the chosen kind of document separation. They are
 * nested under ScannerConfigurationSettings and carry no logic.
 */
namespace Taltatec.Vanguard.CRS.BusinessEntities.Capturing
{
    public class ScannerSettings
    {
        public bool AreBlankPageDropped { get; set; }

        /// <summary>
        /// Pages whose compressed size is below this many KB are blank.
        /// </summary>
        public int BlankPageDropCriteria { get; set; }
    }

    public class ImageProcessingSettings
    {
        public bool Deskew { get; set; }

        public bool RemoveBlackBorder { get; set; }

        public bool Despeckle { get; set; }

        public bool InvertImage { get; set; }

        public bool RemovePunchHole { get; set; }
    }

    public class DocumentSeparationSettings
    {
        public SeparationType SeparationType { get; set; }
    }

    public enum SeparationType
    {
        Barcode,
        SeparationLabel,
        SeparatorSheet
    }
}
