/*
 * Contract for the scanner device layer: it lists scanners, reads their status and capabilities,
 * and runs a scan. During a scan, pages are reported through ImageAcquired, and the run ends with
 * AcquireFinished or AcquireCanceled.
 */
using System;
using System.Collections.Generic;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanCommon.ScanManager
{
    /// <summary>
    /// The scanner device layer.
    /// </summary>
    public interface IScanManager
    {
        event EventHandler<ProcessedImageEventArgs> ImageAcquired;

        event EventHandler AcquireFinished;

        event EventHandler AcquireCanceled;

        IEnumerable<string> GetConnectedScanners();

        ScannerStatus GetScannerStatus(string scannerName);

        /// <summary>
        /// Each non-null member of overrideSettings replaces the scanner's own value; a null member
        /// keeps the value the scanner reports.
        /// </summary>
        ScannerCapabilities GetScannerCapabilities(string scannerName, ScannerCapabilitiesOverrideSettings overrideSettings);

        CrsScannerCapabilities GetCrsScannerCapabilities(string scannerName, int scannerId);

        /// <summary>Acquires the pages; returns after AcquireFinished or AcquireCanceled was raised.</summary>
        void Scan(int taskId, string scannerName, ScannerConfigurationSettings settings, ScannerCapabilitiesOverrideSettings overrideSettings);

        void CancelScan();
    }
}
