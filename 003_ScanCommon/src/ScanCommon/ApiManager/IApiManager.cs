using System.Collections.Generic;
using System.Threading.Tasks;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.Compression;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanCommon.ApiManager
{
    /// <summary>
    /// The calls to the CRS server. A failed call throws.
    /// </summary>
    public interface IApiManager
    {
        ScannerServiceConfiguration WebApiConfig { get; set; }

        IStreamCompressionService CompressionService { get; set; }

        /// <summary>Registers the scanner and returns the id the CRS gave it.</summary>
        Task<int> RegisterScanner(Scanner scanner);

        Task UnregisterScanner(Scanner scanner);

        Task SaveScannerCapabilities(CrsScannerCapabilities capabilities);

        Task UpdateScanningStatuses(int scannerId, ScannerStatus status);

        /// <summary>The unfinished tasks of the given scanners.</summary>
        Task<List<ScannerTaskEntity>> GetTasks(int[] scannerIds);

        void UpdateScanningStatuses(int scannerId, ScannerStatus status, int taskId, ScannerTaskStatus taskStatus, int? batchId, ScannerBatchStatus batchStatus);

        /// <summary>Uploads one document as a multi-page TIFF, compressed by <see cref="CompressionService"/>.</summary>
        void SendFile(int taskId, string documentNumber, int pageCount, bool isAttachment, byte[] file);

        void NotifyAboutAutoStopScan(int taskId);

        ScannerTaskStatus GetScannerTaskStatus(int taskId);
    }
}
