// Stand-in for the TWAIN scanner device, which cannot be had here.
// Each sub-folder of the folder named by the appSetting "ScannerFolder" (relative to the program's folder) is a connected
// scanner; its image files, in name order, are the sheets in its feeder. "ScannerSheetDelay" is the time (ms) one sheet takes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.Models;
using Taltatec.Vanguard.ScanCommon.ScanManager;

namespace ScannerStandIn
{
    public class FolderScanManager : IScanManager
    {
        private static readonly string[] ImageExtensions = { ".png", ".bmp", ".jpg", ".jpeg", ".gif", ".tif", ".tiff" };
        private readonly string _folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ScannerFolder"] ?? "Scanners");
        private volatile bool _cancelRequested;

        public event EventHandler<ProcessedImageEventArgs> ImageAcquired;

        public event EventHandler AcquireFinished;

        public event EventHandler AcquireCanceled;

        public IEnumerable<string> GetConnectedScanners()
        {
            return Directory.Exists(_folder) ? Directory.GetDirectories(_folder).Select(Path.GetFileName).OrderBy(n => n).ToList() : new List<string>();
        }

        public ScannerStatus GetScannerStatus(string scannerName)
        {
            return Directory.Exists(Path.Combine(_folder, scannerName)) ? ScannerStatus.Ready : ScannerStatus.Disabled;
        }

        public ScannerCapabilities GetScannerCapabilities(string scannerName, ScannerCapabilitiesOverrideSettings overrideSettings)
        {
            return new ScannerCapabilities
            {
                HardwareAutoDeskew = overrideSettings?.HardwareAutoDeskew ?? false,
                HardwareRemoveBlackBorder = overrideSettings?.HardwareRemoveBlackBorder ?? false,
                DriverRemovePunchHole = overrideSettings?.DriverRemovePunchHole ?? false
            };
        }

        public CrsScannerCapabilities GetCrsScannerCapabilities(string scannerName, int scannerId)
        {
            var capabilities = GetScannerCapabilities(scannerName, null);
            return new CrsScannerCapabilities
            {
                ScannerId = scannerId,
                HardwareAutoDeskew = capabilities.HardwareAutoDeskew,
                HardwareRemoveBlackBorder = capabilities.HardwareRemoveBlackBorder,
                DriverRemovePunchHole = capabilities.DriverRemovePunchHole
            };
        }

        public void Scan(int taskId, string scannerName, ScannerConfigurationSettings settings, ScannerCapabilitiesOverrideSettings overrideSettings)
        {
            _cancelRequested = false;
            var delay = int.Parse(ConfigurationManager.AppSettings["ScannerSheetDelay"] ?? "0");
            var sheets = Directory.GetFiles(Path.Combine(_folder, scannerName))
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal);
            foreach (var sheet in sheets)
            {
                Thread.Sleep(delay);
                using (var image = new Bitmap(sheet))
                {
                    ImageAcquired?.Invoke(this, new ProcessedImageEventArgs { Image = image });
                }

                if (_cancelRequested)
                {
                    AcquireCanceled?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }

            AcquireFinished?.Invoke(this, EventArgs.Empty);
        }

        public void CancelScan()
        {
            _cancelRequested = true;
        }
    }
}
