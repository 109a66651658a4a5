namespace Taltatec.Vanguard.ScanService.TaskDispatch
{
    using Caliburn.Micro;
    using ScanCommon.Models;

    /// <summary>
    /// Starts a scanning for each task of the ready scanners.
    /// </summary>
    public interface IScanTaskDispatcher
    {
        ScannerServiceConfiguration WebApiConfiguration { get; set; }

        int LaunchedScanningInstancesCount { get; }

        bool IsConfigurationLoaded { get; }

        IObservableCollection<Scanner> Scanners { get; set; }

        void Start();
    }
}
