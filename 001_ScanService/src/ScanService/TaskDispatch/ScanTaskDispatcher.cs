/*
 * Matches scanning tasks fetched from the API to ready scanners and launches one scanning instance
 * per task. Assigning Scanners refreshes each scanner's state from the scan manager. Start then
 * keeps the Ready scanners, asks the API for their tasks, skips tasks that are already launched,
 * marks the matched scanner Processing and passes the task to the scanning instance manager with a
 * callback. That callback reports the final statuses and the auto-stop to the API.
 */
namespace Taltatec.Vanguard.ScanService.TaskDispatch
{
    using System;
    using System.Linq;
    using Caliburn.Micro;
    using CRS.BusinessEntities.Scanning;
    using Infrastructure.Logging;
    using Infrastructure.ReferenceData.Enums;
    using ScanCommon.ApiManager;
    using ScanCommon.Models;
    using ScanCommon.ScanManager;
    using ScanningInstanceManager;

    public class ScanTaskDispatcher : IScanTaskDispatcher
    {
        private readonly IApiManager _api;
        private readonly IScanManager _scannerManager;
        private readonly IScanningInstanceManager _scanningInstanceManager;

        private IObservableCollection<Scanner> _scanners;

        public ScanTaskDispatcher(IApiManager api, IScanManager scanMgr, IScanningInstanceManager scanningInstanceManager)
        {
            _api = api;
            _scannerManager = scanMgr;
            _scanningInstanceManager = scanningInstanceManager;
        }

        /// <summary>
        /// Runs on the finalizer thread when the dispatcher is collected, at a time the runtime
        /// chooses, and stops the launched scanning instances.
        /// </summary>
        ~ScanTaskDispatcher()
        {
            _scanningInstanceManager.StopExistingLaunchedScanning();
        }

        public ScannerServiceConfiguration WebApiConfiguration
        {
            get
            {
                return _api.WebApiConfig;
            }

            set
            {
                if (value != null)
                {
                    _api.WebApiConfig = value;
                }
            }
        }

        public int LaunchedScanningInstancesCount
        {
            get
            {
                return _scanningInstanceManager.LaunchedScanningInstancesCount;
            }
        }

        public bool IsConfigurationLoaded
        {
            get
            {
                // True only when the configuration and its server section exist and the base
                // address, SAML certificate path, password and token validation timeout are all
                // non-empty; a single empty string makes it false.
                return _api.WebApiConfig != null
                                && _api.WebApiConfig.Server != null
                                && !string.IsNullOrEmpty(_api.WebApiConfig.Server.BaseAddress)
                                && !string.IsNullOrEmpty(_api.WebApiConfig.Server.SamlCertificatePath)
                                && !string.IsNullOrEmpty(_api.WebApiConfig.Server.SamlPassword)
                                && !string.IsNullOrEmpty(_api.WebApiConfig.Server.SamlTokenValidationTimeOut);
            }
        }

        public IObservableCollection<Scanner> Scanners
        {
            get
            {
                return _scanners;
            }

            set
            {
                _scanners = value;
                foreach (var s in _scanners)
                {
                    s.State = _scannerManager.GetScannerStatus(s.Name);
                }
            }
        }

        /// <summary>
        /// Callers cannot await this async void method; exceptions thrown inside the try are logged
        /// here and not propagated.
        /// </summary>
        public async void Start()
        {
            LegacyLogger.LogDebugMethodWithSpecifiedNameStart("Start ScanTaskDispatcher");
            // For example, with scanners A Ready, B Processing and C Ready, only the ids of A and
            // C are sent to GetTasks.
            var readyScanners = Scanners.Where(s => s.State == ScannerStatus.Ready).ToList();
            if (readyScanners.Count > 0)
            {
                try
                {
                    var tasks = await _api.GetTasks(readyScanners.Select(s => s.Id).ToArray());
                    if (tasks != null)
                    {
                        // A task whose ScannerTaskId already has a launched instance is skipped,
                        // so repeated Start calls do not launch the same task twice; a task with
                        // no matching ready scanner is skipped too.
                        foreach (var taskEntity in tasks.Where(x => !_scanningInstanceManager.IsScanningLaunchedForScannerTask(x.ScannerTaskId)))
                        {
                            var scanner = readyScanners.FirstOrDefault(s => s.Id == taskEntity.ScannerId);
                            if (scanner != null)
                            {
                                // Setting Processing first keeps this scanner out of the ready
                                // list on the next Start.
                                scanner.State = ScannerStatus.Processing;
                                StartScanning(taskEntity);
                                LegacyLogger.LogInfo($"Thread processed for task {taskEntity.ScannerTaskId} and scanner with Id {taskEntity.ScannerId}");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LegacyLogger.LogError(e);
                }
            }

            LegacyLogger.LogDebugMethodWithSpecifiedNameEnd("Start ScanTaskDispatcher");
        }

        private void StartScanning(ScannerTaskEntity task)
        {
            Scanner taskScanner = Scanners.FirstOrDefault(x => x.Id == task.ScannerId);
            if (taskScanner != null)
            {
                _scanningInstanceManager.StartNewScanning(task, taskScanner, () =>
                {
                    try
                    {
                        // The task ends as AdminSuspended only when both IsAdminSuspend and
                        // IsInsertAction are set, and as Completed otherwise; the scanner returns
                        // to Ready and the batch becomes Complete.
                        _api.UpdateScanningStatuses(taskScanner.Id, ScannerStatus.Ready, task.ScannerTaskId, (task.ScannerTaskConfiguration.IsAdminSuspend && task.ScannerTaskConfiguration.IsInsertAction) ? ScannerTaskStatus.AdminSuspended : ScannerTaskStatus.Completed, null, ScannerBatchStatus.Complete);

                        // after task complete we should remove batches and pages without sync on server
                        _api.NotifyAboutAutoStopScan(task.ScannerTaskId);
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and do not leave the callback; if the status update
                        // throws, the auto-stop notification is skipped.
                        LegacyLogger.LogError(e);
                    }
                });
            }
        }
    }
}
