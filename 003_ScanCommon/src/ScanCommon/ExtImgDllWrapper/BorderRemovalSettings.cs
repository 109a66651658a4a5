namespace Taltatec.Vanguard.ScanCommon.ExtImgDllWrapper
{
    /// <summary>
    /// How a black border is told from the page.
    /// </summary>
    public class BorderRemovalSettings
    {
        /// <summary>Pixels darker than this (0-255) are black.</summary>
        public int BlackThreshold { get; set; }

        /// <summary>A row or column with at least this percent of black pixels belongs to the border.</summary>
        public int BlackPercent { get; set; }
    }
}
