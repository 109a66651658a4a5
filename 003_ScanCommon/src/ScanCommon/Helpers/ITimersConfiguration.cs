namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// The intervals of the timers.
    /// </summary>
    public interface ITimersConfiguration
    {
        /// <summary>Seconds between two checks for scan tasks.</summary>
        int GetTimerInterval();

        /// <summary>Milliseconds between two reads of the task status.</summary>
        int GetCheckForStopScanRequestInterval();

        /// <summary>Seconds before Stop is pressed on a no paper window.</summary>
        int GetNoPaperStopInterval();

        /// <summary>Seconds before Retry is pressed on a no paper window.</summary>
        int GetNoPaperRetryInterval();
    }
}
