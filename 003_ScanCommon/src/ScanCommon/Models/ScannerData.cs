namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// The scanner that ScanModule scans with.
    /// </summary>
    public class ScannerData
    {
        /// <summary>
        /// The tests pass this to ScanModule as XML, which needs the public setters.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
