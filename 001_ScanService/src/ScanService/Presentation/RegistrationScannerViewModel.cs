/*
 * Registers and unregisters scanners with the server (the CRS calls) and keeps two lists in step:
 * registered scanners in Scanners and connected but unregistered ones in ConnectedScanners.
 * Registering gets an Id from the server, saves capabilities and local configuration, moves the
 * scanner between the lists and marks it Enabled. Unregistering does the reverse and marks it
 * Disabled. If a step throws, the local changes are rolled back, an error dialog is shown and the
 * exception is logged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Taltatec.Vanguard.ScanCommon.ScanManager;
using Ninject;

namespace Taltatec.Vanguard.ScanService.Presentation
{
    public class RegistrationScannerViewModel
    {
        private readonly IScanManager _scannerManager;
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Resolved again on every call to get ScannerConfigurationHelper and IApiManager. It is
        /// set both by the Inject attribute and by the constructor.
        /// </summary>
        [Inject]
        private IKernel Kernel { get; set; }

        public IObservableCollection<Scanner> ConnectedScanners { get; set; }

        public IObservableCollection<Scanner> Scanners { get; set; }

        public Scanner CurrentScanner { get; set; }

        public Scanner SelectedScanner { get; set; }

        public RegistrationScannerViewModel(IObservableCollection<Scanner> scanners, IEventAggregator eventAggregator, IWindowManager windowManager, IScanManager scannerManager, IKernel kernel)
        {
            _scannerManager = scannerManager;
            _eventAggregator = eventAggregator;
            _windowManager = windowManager;
            Scanners = scanners;
            // Scanners must already be set here, because the connected list is filtered against
            // its names. GetConnectedDevices does not use Kernel, so assigning Kernel afterwards
            // is harmless.
            GetConnectedDevices();
            Kernel = kernel;
        }

        public async Task RegisterScanner()
        {
            LegacyLogger.LogDebugMethodStart();
            if (CurrentScanner != null)
            {
                // The local copy lets the catch block roll back even if CurrentScanner changes
                // during the awaits.
                var workScanner = CurrentScanner;
                try
                {
                    int id = await RegisterScannerOnCrs(CurrentScanner);
                    var currentScannerName = CurrentScanner.Name;
                    // The Id must be set before the capabilities step, which does nothing when Id
                    // is not positive.
                    CurrentScanner.Id = id;

                    await RegisterScannerCapabilities(CurrentScanner);
                    Kernel.Get<ScannerConfigurationHelper>().AddScannerConfig(CurrentScanner);
                    Scanners.Add(CurrentScanner);
                    ConnectedScanners.Remove(CurrentScanner);
                    // The Id is looked up by name in Scanners. First throws if no match, and the
                    // catch block then rolls back.
                    await Kernel.Get<IApiManager>()
                        .UpdateScanningStatuses(Scanners.First(scanner => scanner.Name.Equals(currentScannerName)).Id,
                            ScannerStatus.Enabled);
                }
                catch (Exception ex)
                {
                    Kernel.Get<ScannerConfigurationHelper>().RemoveScannerConfig(workScanner.Name);
                    if (Scanners.Remove(workScanner))
                    {
                        ConnectedScanners.Add(workScanner);
                    }

                    ShowErrorMessage(ex.Message + "\nPlease check connection to the server.");
                    LegacyLogger.LogError(ex.ToString());
                }
            }
            LegacyLogger.LogDebugMethodEnd();
        }

        public async Task UnregisterScanner()
        {
            LegacyLogger.LogDebugMethodStart();
            if (SelectedScanner != null)
            {
                var workScanner = SelectedScanner;
                var unregisteredOnCrs = false;
                try
                {
                    // Local state is changed before the server call. The catch block restores it
                    // unless the server unregistration succeeded.
                    Kernel.Get<ScannerConfigurationHelper>().RemoveScannerConfig(SelectedScanner.Name);
                    // Copies the Id from the first registered scanner with the same name, because
                    // the server calls below need it. If there is none, First throws into the
                    // catch block.
                    workScanner.Id = Scanners.First(scanner => scanner.Name.Equals(workScanner.Name)).Id;
                    Scanners.Remove(workScanner);
                    ConnectedScanners.Add(workScanner);
                    await UnregisterScannerOnCrs(workScanner);
                    // After this point the server no longer has the scanner. A later failure, such
                    // as in the status update, is reported but not rolled back.
                    unregisteredOnCrs = true;
                    await Kernel.Get<IApiManager>()
                        .UpdateScanningStatuses(workScanner.Id, ScannerStatus.Disabled);
                }
                catch (Exception ex)
                {
                    if (!unregisteredOnCrs)
                    {
                        Kernel.Get<ScannerConfigurationHelper>().AddScannerConfig(workScanner);
                        Scanners.Add(workScanner);
                        ConnectedScanners.Remove(workScanner);
                    }

                    ShowErrorMessage(ex.Message + "\nPlease check connection to the server.");
                    LegacyLogger.LogError(ex.ToString());
                }
            }
            LegacyLogger.LogDebugMethodEnd();
        }

        private void GetConnectedDevices()
        {
            // Except compares names and yields distinct results, so registered names drop out and
            // duplicates collapse. For example, connected "A","B","A" with "B" registered gives
            // one new Scanner "A" with State Enabled.
            var connected = _scannerManager.GetConnectedScanners().Except(Scanners.Select(s => s.Name)).Select(s => new Scanner() { Name = s, State = ScannerStatus.Enabled });
            ConnectedScanners = new BindableCollection<Scanner>(connected);
        }

        private async Task<int> RegisterScannerOnCrs(Scanner scanner)
        {
            return await Kernel.Get<IApiManager>().RegisterScanner(scanner);
        }

        private async Task RegisterScannerCapabilities(Scanner scanner)
        {
            LegacyLogger.LogDebugMethodStart();

            // A non-positive Id means no server registration to attach capabilities to. Null
            // capabilities are also skipped without error.
            if (scanner.Id > 0)
            {
                CrsScannerCapabilities capabilities = _scannerManager.GetCrsScannerCapabilities(scanner.Name, scanner.Id);

                if (capabilities != null)
                {
                    await Kernel.Get<IApiManager>().SaveScannerCapabilities(capabilities);
                }
            }

            LegacyLogger.LogDebugMethodEnd();
        }

        private async Task UnregisterScannerOnCrs(Scanner scanner)
        {
            await Kernel.Get<IApiManager>().UnregisterScanner(scanner);
        }

        private void ShowErrorMessage(string message)
        {
            // The dialog is modal: ShowDialog blocks until it is closed, so the catch blocks
            // finish only after the user dismisses it.
            var windowParameters = new System.Collections.Generic.Dictionary<string, object>()
            {
                { "ResizeMode", ResizeMode.NoResize },
                { "WindowStyle", WindowStyle.ToolWindow },
                { "ShowInTaskbar", false }
            };
            var viewModel = new MessageViewModel("Error", message);
            _windowManager.ShowDialog(viewModel, null, windowParameters);
        }
    }
}
