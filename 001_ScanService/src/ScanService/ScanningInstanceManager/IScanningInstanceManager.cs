/*
 * Contract for running one scanning per task. A scanning is started for a task and its scanner,
 * with a callback for when it ends. Callers can ask whether a task already has a scanning, count
 * the launched ones and stop them.
 */
using System;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanService.ScanningInstanceManager
{
    /// <summary>
    /// Starts and stops the scanning instances.
    /// </summary>
    public interface IScanningInstanceManager
    {
        int LaunchedScanningInstancesCount { get; }

        void StartNewScanning(ScannerTaskEntity task, Scanner taskScanner, Action onScanningEndAction);

        bool IsScanningLaunchedForScannerTask(int scannerTaskId);

        void StopExistingLaunchedScanning();
    }
}
