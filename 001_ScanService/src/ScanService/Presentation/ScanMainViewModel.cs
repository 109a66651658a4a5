/*
 * Builds the scan service's main view model. It loads the scanner list and the list of windows to
 * close from configuration, then reports each registered scanner's capabilities and status to the
 * API. It runs three timers: a dispatcher timer checks the service configuration and starts the
 * task dispatcher, a second polls scanner states, and a thread-pool timer handles unexpected TWAIN
 * driver windows. When the user is an administrator and the process is elevated, the state timer
 * also logs performance counters. The Scanners collection is shared with the task dispatcher, so
 * it is filled before it is handed over.
 */
using System;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Caliburn.Micro;
using Taltatec.Vanguard.ScanService.Utils;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanCommon.EventArgs;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Taltatec.Vanguard.ScanCommon.ScanManager;
using Taltatec.Vanguard.ScanService.Events;
using Taltatec.Vanguard.ScanService.TaskDispatch;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Ninject;
using Window = Taltatec.Vanguard.ScanCommon.Models.Window;
using System.Linq;
using System.Collections.Generic;

namespace Taltatec.Vanguard.ScanService.Presentation
{
    /// <summary>
    /// Defines the main view model of the Scan Service.
    /// </summary>
    public class ScanMainViewModel : PropertyChangedBase
    {
        #region Members

        private readonly IEventAggregator _eventAggregator;

        private readonly IWindowManager _windowManager;

        private readonly IScanTaskDispatcher _scanTaskDispatcher;

        /// <summary>
        /// These counters are created only when the user has admin rights and the process is
        /// elevated, and stay null otherwise. LogPerformanceCounters is attached to a timer only
        /// under that same condition.
        /// </summary>
        private readonly PerfCounter _workingSetCounter;
        private readonly PerfCounter _virtualBytesCounter;
        private readonly PerfCounter _threadsCounter;
        private readonly PerfCounter _netClrMemoryCounter;
        private readonly PerfCounter _cpuCounter;
        private readonly PerfCounter _totalCpuCounter;
        private readonly PerfCounter _totalMemoryCounter;

        /// <summary>
        /// Each tick stops this timer and restarts it afterwards. RegisterScanner also pauses it,
        /// so a tick cannot show a second configuration dialog while one is open.
        /// </summary>
        private DispatcherTimer _taskCheckTimer;

        private DispatcherTimer _scannerStateUpdateTimer;

        /// <summary>
        /// This System.Threading.Timer calls back on a thread-pool thread, not the dispatcher
        /// thread. From there it reads WindowsToClose.
        /// </summary>
        private Timer _twainDriverWindowTimer;

        /// <summary>
        /// Indicates Is user account is member of Administrators group.
        /// </summary>
        private bool _hasAdminRights;

        /// <summary>
        /// The kernel is used as a service locator. Helpers and managers are resolved with Get at
        /// each use instead of being kept in fields.
        /// </summary>
        private readonly IKernel _kernel;
        #endregion

        #region Properties

        /// <summary>
        /// Indicates list of scanners.
        /// </summary>
        public IObservableCollection<Scanner> Scanners { get; set; }

        /// <summary>
        /// Indicates list of windows to close.
        /// </summary>
        public List<Window> WindowsToClose { get; set; }

        /// <summary>
        /// Indicates Scan Service name with version info
        /// </summary>
        public string AppTitleWithVersion
        {
            get
            {
                // The version comes from the executing assembly, giving text such as "Title
                // v.1.2.0.0".
                return string.Format("{0} v.{1}", Resources.ScanMain_Title, Assembly.GetExecutingAssembly().GetName().Version);
            }
        }
        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanMainViewModel" /> class.
        /// </summary>
        public ScanMainViewModel(IEventAggregator eventAggregator, IWindowManager windowManager, IScanTaskDispatcher scanTaskDispatcher, IKernel kernel)
        {
            // This hooks the whole AppDomain so that crashes from any thread are logged before the
            // process ends.
            AppDomain.CurrentDomain.UnhandledException += currentDomain_UnhandledException;
            _eventAggregator = eventAggregator;
            _windowManager = windowManager;
            _scanTaskDispatcher = scanTaskDispatcher;
            _kernel = kernel;

            // Admin membership is read once here. Both the counter creation and the counter
            // logging also require the process to be elevated.
            _hasAdminRights = UacHelper.IsUserAdministrator;
            LegacyLogger.LogDebug("User has admin rights: {0}", _hasAdminRights);
            LegacyLogger.LogDebug("Process runs with admin rights: {0}", UacHelper.IsProcessElevated);

            if (_hasAdminRights && UacHelper.IsProcessElevated)
            {
                _workingSetCounter = new PerfCounter(Constants.ProcessCategoryName, Constants.WorkingSetCounterName);
                _virtualBytesCounter = new PerfCounter(Constants.ProcessCategoryName, Constants.VirtualBytesCounterName);
                _threadsCounter = new PerfCounter(Constants.ProcessCategoryName, Constants.ThreadCountCounterName);
                _netClrMemoryCounter = new PerfCounter(Constants.NetClrMemoryCategoryName, Constants.BytesInAllHeapsCounterName);
                _cpuCounter = new PerfCounter(Constants.ProcessCategoryName, Constants.ProcessorTimeCounterName);

                _totalCpuCounter = new PerfCounter(Constants.ProcessCategoryName, Constants.ProcessorTimeCounterName, Constants.Total);
                _totalMemoryCounter = new PerfCounter(Constants.MemoryCategoryName, Constants.AvailableMBytesCounterName, string.Empty);
            }

            _eventAggregator.Subscribe(this);

            Scanners = new BindableCollection<Scanner>();
            // The handler is attached before the configuration load, so the AddRange there raises
            // it and wires StatusChanged on every loaded scanner.
            Scanners.CollectionChanged += ScannersOnCollectionChanged;
            WindowsToClose = new List<Window>();

            InitScannersAndWindowsFromConfig();
            InitTimers(kernel);

            // The dispatcher receives this same collection instance, so later additions made by
            // the registration dialog are visible to it.
            _scanTaskDispatcher.Scanners = Scanners;

            RegisterScannerCapabilities();
            // With forceUpdate set, every registered scanner's state is sent to the API even
            // though it has no previous change to report.
            UpdateScannersStatus(forceUpdate : true);
        }

        /// <summary>
        /// Unhandled exceptions logger.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (Exception)e.ExceptionObject;
            if (exception != null)
            {
                LegacyLogger.LogError($"Unexpected Scan Service crash with exception - {exception.Message}");
                LegacyLogger.LogError($"StackTrace - {exception.StackTrace}");
                LegacyLogger.LogError($"Source - {exception.Source}");
            }
        }
        #endregion

        #region Private functions
        private void InitTimers(IKernel kernel)
        {
            // The configured interval is in seconds. The state timer uses twice this value and the
            // TWAIN window timer a quarter of it.
            _taskCheckTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(_kernel.Get<ConfigurationHelper>().GetTimerInterval())
            };
            _taskCheckTimer.Tick += TaskCheckTimerTick;
            _taskCheckTimer.Start();

            // set timer for check and close unexpected TWAIN driver window
            var interval = TimeSpan.FromSeconds(_kernel.Get<ConfigurationHelper>().GetTimerInterval() / 4d);
            // The due time equals the period, so the first check runs one interval after start and
            // then repeats at that period.
            _twainDriverWindowTimer = new Timer(CheckAndHandleTwainWindow, null, interval, interval);

            _scannerStateUpdateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(_kernel.Get<ConfigurationHelper>().GetTimerInterval() * 2)
            };
            _scannerStateUpdateTimer.Tick += ScannerStateUpdateTimerTick;
            // This adds a second Tick handler. It runs after ScannerStateUpdateTimerTick, whose
            // finally block has already restarted the timer.
            if (_hasAdminRights && UacHelper.IsProcessElevated)
            {
                _scannerStateUpdateTimer.Tick += LogPerformanceCounters;
            }
            _scannerStateUpdateTimer.Start();
        }

        private void CheckAndHandleTwainWindow(object state)
        {
            // A new WindowHelper with a freshly resolved INativeApi is built on every callback.
            new WindowHelper(_kernel.Get<INativeApi>()).CheckAndHandleNoPaperWindows(WindowsToClose);
        }

        private void ScannerStateUpdateTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first keeps ticks from piling up while statuses are fetched. The
                // finally block restarts the timer even after an exception, and the next tick
                // comes a full interval after this one ends.
                _scannerStateUpdateTimer.Stop();
                UpdateScannersStatus();
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError(ex);
            }
            finally
            {
                _scannerStateUpdateTimer.Start();
            }
        }

        private void LogPerformanceCounters(object sender, EventArgs e)
        {
            try
            {
                // CPU time is divided by the processor count because the process counter sums over
                // all cores. For example, 150 on 4 cores is logged as 37.50%.
                LegacyLogger.LogInfo($"Performance counters data:\r\nWorkingSet: {PerfCounterValueConverter.ToMegabytesInText(_workingSetCounter.GetValue())}\t" +
                    $"VirtualBytes: {PerfCounterValueConverter.ToMegabytesInText(_virtualBytesCounter.GetValue())}\t" +
                    $"ThreadsCount: {_threadsCounter.GetValue()}\t" +
                    $".Net CLR Memory(Bytes in all heaps): {PerfCounterValueConverter.ToMegabytesInText(_netClrMemoryCounter.GetValue())}\t" +
                    $"CPU: {_cpuCounter.GetValue() / Environment.ProcessorCount:F}%\t" +
                    $"Launched ScanModules: {_scanTaskDispatcher.LaunchedScanningInstancesCount}");

                // One metrics block is logged for each scanning instance that the dispatcher
                // reports as launched.
                for (var i = 0; i < _scanTaskDispatcher.LaunchedScanningInstancesCount; i++)
                {
                    var collector = new ScanModulePerfCountersCollector();
                    LegacyLogger.LogInfo($"ScanModule_{i} performance metrics:\r\n{collector.GetMetrics()}");
                }

                // Total CPU is scaled the same way. The available-memory counter is logged as
                // read, labelled MB.
                LegacyLogger.LogInfo($"System resources: CPU usage: {_totalCpuCounter.GetValue() / Environment.ProcessorCount:F}%\t" +
                                     $"Available memory: {_totalMemoryCounter.GetValue()} MB");
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError(ex);
            }
        }
        #endregion

        #region Menu Methods

        /// <summary>
        /// Registers the scanner.
        /// </summary>
        public void RegisterScanner()
        {
            LegacyLogger.LogDebugMethodStart();
            try
            {
                // The try/finally restarts the task timer even if the check throws. The timer is
                // therefore running again while the registration dialog below is open.
                _taskCheckTimer.Stop();
                CheckServiceConfig();
            }
            finally
            {
                _taskCheckTimer.Start();
            }
            // The dialog gets the shared Scanners collection, so scanners it adds or removes reach
            // the dispatcher as well.
            _windowManager.ShowDialog(new RegistrationScannerViewModel(Scanners, _eventAggregator, _windowManager, _kernel.Get<IScanManager>(), _kernel));
            LegacyLogger.LogDebugMethodEnd();
        }

        /// <summary>
        /// Configures the server.
        /// </summary>
        public void ConfigureServer()
        {
            LegacyLogger.LogDebugMethodStart();

            // Unlike the dialog in CheckServiceConfig, this window is shown without blocking.
            var serviceConfigView = new ServiceConfigurationViewModel(_scanTaskDispatcher.WebApiConfiguration, _kernel);

            _windowManager.ShowWindow(serviceConfigView);
            LegacyLogger.LogDebugMethodEnd();
        }

        #endregion

        private void InitScannersAndWindowsFromConfig()
        {
            try
            {
                // Clearing first makes a reload replace the lists instead of appending to them.
                Scanners.Clear();
                WindowsToClose.Clear();

                var scannersConfig = _kernel.Get<ScannerConfigurationHelper>().GetScannersConfig();
                if (scannersConfig != null)
                {
                    if (scannersConfig.Scanners != null)
                    {
                        Scanners.AddRange(scannersConfig.Scanners);

                        // Duplicate Ids are only logged, and every duplicate stays in Scanners.
                        // For example, Ids 3, 5, 3 log "[3]".
                        var duplicatedScannersConfiguration = Scanners.GroupBy(scannerConfig => scannerConfig.Id).Where(group => group.Count() > 1).Select(group => group.Key.ToString()).ToList();
                        if (duplicatedScannersConfiguration.Count > 0)
                        {
                            LegacyLogger.LogDebug($"Configuration error: duplicated scanners configuration found![{string.Join(",", duplicatedScannersConfiguration)}]");
                        }
                    }

                    // Driver versions are logged whenever the configuration object exists. If its
                    // scanner list was null, the loop has nothing to visit.
                    LogDriverVersionForRegisteredScanners();
                }
                // Window titles are read separately from the scanner list. An exception in either
                // part lands in the catch below and can leave the lists partly filled.
                var scannersWindowsTitleConfigurations = _kernel.Get<ScannerConfigurationHelper>().GetWindowTitlesConfig();
                if (scannersWindowsTitleConfigurations != null)
                {
                    if (scannersWindowsTitleConfigurations.Windows != null)
                    {
                        WindowsToClose.AddRange(scannersWindowsTitleConfigurations.Windows);
                    }
                }
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError($"Error while loading scanner's data from configuration {ex}");
            }
        }

        private void LogDriverVersionForRegisteredScanners()
        {
            try
            {
                // One try wraps the whole loop, so a failure for one scanner stops logging for the
                // rest.
                foreach (var scanner in Scanners)
                {
                    var driversChecker = new DriversChecker(scanner.Name);
                    var driverVersion = driversChecker.GetDeviceDriverVersion();
                    LegacyLogger.LogInfo("Scanner {0} uses driver {1}", scanner.Name, driverVersion);
                }
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError("Could not get list of drivers versions for registered scanners.", ex);
            }
        }

        private void TaskCheckTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping the timer prevents a re-entrant tick while the modal configuration
                // dialog or the dispatcher start is still running.
                _taskCheckTimer.Stop();
                CheckServiceConfig();
                // Start is called on every tick, and only after the configuration check.
                _scanTaskDispatcher.Start();
            }
            catch (Exception ex)
            {
                LegacyLogger.LogError(ex);
            }
            finally
            {
                _taskCheckTimer.Start();
            }
        }

        private void CheckServiceConfig()
        {
            // The dialog appears only while the dispatcher reports no loaded configuration.
            // ShowDialog blocks until the user closes it.
            if (!_scanTaskDispatcher.IsConfigurationLoaded)
            {
                var serviceConfigView = new ServiceConfigurationViewModel(_scanTaskDispatcher.WebApiConfiguration, _kernel);

                _windowManager.ShowDialog(serviceConfigView);
                if (serviceConfigView.ConfigWasSaved)
                {
                    serviceConfigView.ConfigWasSaved = false;
                }
            }
        }

        private void UpdateScannersStatus(bool forceUpdate = false)
        {
            // Only scanners with an Id above zero are queried.
            foreach (var scanner in Scanners.Where(scanner => scanner.Id > 0))
            {
                var prevState = scanner.State;
                var scannerState = _kernel.Get<IScanManager>().GetScannerStatus(scanner.Name);
                scanner.State = scannerState;
                // The new state is always stored, but the API is called only on a change or a
                // forced update. For example, Ready followed by Ready without forceUpdate makes no
                // call.
                if (prevState != scannerState || forceUpdate)
                {
                    _kernel.Get<IApiManager>().UpdateScanningStatuses(scanner.Id, scanner.State);
                }
            }
        }

        private void RegisterScannerCapabilities()
        {
            foreach (var scanner in Scanners.Where(scanner => scanner.Id > 0))
            {
                var scannerCapabilities = _kernel.Get<IScanManager>().GetCrsScannerCapabilities(scanner.Name, scanner.Id);
                // Scanners whose capabilities come back null are skipped.
                if (scannerCapabilities != null)
                    _kernel.Get<IApiManager>().SaveScannerCapabilities(scannerCapabilities);
            }
        }

        #region ScannerEventhandlers
        private void ScannersOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (Scanners != null)
            {
                foreach (var scanner in Scanners)
                {
                    // Assignment rather than += means repeated collection changes never stack the
                    // handler more than once on a scanner.
                    scanner.StatusChanged = ScannerOnStatusChanged;
                }
            }
        }

        /// <summary>
        /// Handles scanner status changes
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="scannerStatusChangedEventArgs">The <see cref="ScannerStatusChangedEventArgs"/> instance containing the event data.</param>
        private void ScannerOnStatusChanged(object sender, ScannerStatusChangedEventArgs scannerStatusChangedEventArgs)
        {
            // The scanner is taken from the event arguments, not from the sender.
            var scanner = scannerStatusChangedEventArgs.Scanner;
            LegacyLogger.LogInfo($"Scanner status [ScannerName: {scanner.Name}; ScannerId: {scanner.Id}]: {scanner.State}");
        }
        #endregion
    }
}
