/*
 * Shape of a CRS scan task as it is deserialized from the task list. It holds the task and scanner
 * ids, the profile whose settings drive the scanning, and per-task flags. It has no behaviour.
 */
namespace Taltatec.Vanguard.CRS.BusinessEntities.Scanning
{
    /// <summary>
    /// A scan task of the CRS for one scanner.
    /// </summary>
    public class ScannerTaskEntity
    {
        public int ScannerTaskId { get; set; }

        public int ScannerId { get; set; }

        public ScannerProfile ScannerProfile { get; set; }

        public ScannerTaskConfiguration ScannerTaskConfiguration { get; set; }
    }

    public class ScannerProfile
    {
        public ScannerConfigurationSettings Settings { get; set; }
    }

    public class ScannerTaskConfiguration
    {
        public bool IsInsertAction { get; set; }

        public bool IsAttachment { get; set; }

        public bool IsAdminSuspend { get; set; }
    }
}
