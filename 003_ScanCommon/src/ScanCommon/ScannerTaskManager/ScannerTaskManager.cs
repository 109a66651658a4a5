/*
 * Polls the CRS for the status of one task. Initialize reads the status once on the calling
 * thread, so Status is already set when it returns, and then starts a timer that re-reads it every
 * configured interval until Dispose is called. A failed read is logged and leaves the previous
 * Status in place.
 */
using System;
using System.Threading;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanCommon.Helpers;

namespace Taltatec.Vanguard.ScanCommon.ScannerTaskManager
{
    /// <summary>
    /// Reads the task's status on the CRS at once, then every check for stop scan request interval.
    /// </summary>
    public class ScannerTaskManager : IScannerTaskManager
    {
        private readonly IApiManager _api;
        private readonly ITimersConfiguration _timersConfiguration;
        private Timer _timer;
        private int _taskId;

        public ScannerTaskManager(IApiManager api, ITimersConfiguration timersConfiguration)
        {
            _api = api;
            _timersConfiguration = timersConfiguration;
        }

        public ScannerTaskStatus Status { get; private set; }

        public void Initialize(int taskId)
        {
            _taskId = taskId;
            // If this first read fails, Status stays at the enum's default value until a timer
            // read succeeds.
            ReadStatus(null);
            var interval = _timersConfiguration.GetCheckForStopScanRequestInterval();
            // Because the due time equals the period, the first timer read comes one interval
            // after the direct read. Timer callbacks run on thread-pool threads and can overlap if
            // a read takes longer than the interval.
            _timer = new Timer(ReadStatus, null, interval, interval);
        }

        public void Dispose()
        {
            // The null check covers a manager whose Initialize was never called.
            _timer?.Dispose();
        }

        private void ReadStatus(object state)
        {
            try
            {
                Status = _api.GetScannerTaskStatus(_taskId);
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError("Could not read the status of task " + _taskId, ex);
            }
        }
    }
}
