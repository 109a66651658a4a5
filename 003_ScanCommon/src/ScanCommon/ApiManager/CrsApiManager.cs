/*
 * Client for the CRS Web API. Every call builds a path relative to WebApiConfig.Server.BaseAddress
 * and goes through SendAsync. SendAsync sends byte arrays as raw content and any other body as
 * JSON with enums written as names. It returns the response text and throws HttpRequestException
 * with the status code and body when the status is not a success. The void and plain-typed methods
 * block on SendAsync through Send, while the Task-returning ones stay asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.Compression;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanCommon.ApiManager
{
    /// <summary>
    /// Calls the CRS Web API at <see cref="WebApiConfig"/>'s base address with JSON over HTTP.
    /// The SAML sign-in of the real server is not part of this build.
    /// </summary>
    public class CrsApiManager : IApiManager
    {
        /// <summary>
        /// One static client is shared by every instance and call, and no per-request headers are
        /// set on it.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public ScannerServiceConfiguration WebApiConfig { get; set; }

        public IStreamCompressionService CompressionService { get; set; }

        public async Task<int> RegisterScanner(Scanner scanner)
        {
            // The response body is parsed as a JSON integer; "42" gives scanner id 42.
            return JsonConvert.DeserializeObject<int>(await SendAsync(HttpMethod.Post, "api/scanners", scanner).ConfigureAwait(false));
        }

        public Task UnregisterScanner(Scanner scanner) => SendAsync(HttpMethod.Delete, $"api/scanners/{scanner.Id}");

        public Task SaveScannerCapabilities(CrsScannerCapabilities capabilities) =>
            SendAsync(HttpMethod.Post, $"api/scanners/{capabilities.ScannerId}/capabilities", capabilities);

        /// <summary>
        /// Sends a body such as {"Status":"Ready"}, because the enum is written by name.
        /// </summary>
        public Task UpdateScanningStatuses(int scannerId, ScannerStatus status) =>
            SendAsync(HttpMethod.Put, $"api/scanners/{scannerId}/status", new { Status = status });

        public async Task<List<ScannerTaskEntity>> GetTasks(int[] scannerIds)
        {
            // Ids are joined with commas, so [3, 7] gives api/tasks?scannerIds=3,7, and an empty
            // array gives an empty value.
            var json = await SendAsync(HttpMethod.Get, "api/tasks?scannerIds=" + string.Join(",", scannerIds)).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<ScannerTaskEntity>>(json);
        }

        public void UpdateScanningStatuses(int scannerId, ScannerStatus status, int taskId, ScannerTaskStatus taskStatus, int? batchId, ScannerBatchStatus batchStatus)
        {
            // A null batchId is serialized as a JSON null.
            Send(HttpMethod.Put, $"api/scanners/{scannerId}/status",
                new { Status = status, TaskId = taskId, TaskStatus = taskStatus, BatchId = batchId, BatchStatus = batchStatus });
        }

        public void SendFile(int taskId, string documentNumber, int pageCount, bool isAttachment, byte[] file)
        {
            // A null document number is sent as an empty value. CompressionService must be set
            // before this call; the compressed bytes go out as raw content, not JSON.
            Send(HttpMethod.Post, $"api/tasks/{taskId}/documents?documentNumber={Uri.EscapeDataString(documentNumber ?? string.Empty)}&pageCount={pageCount}&isAttachment={isAttachment}",
                CompressionService.Compress(file));
        }

        public void NotifyAboutAutoStopScan(int taskId) => Send(HttpMethod.Post, $"api/tasks/{taskId}/autostop");

        /// <summary>
        /// The response text is read as a JSON enum; Json.NET accepts either the member name in
        /// quotes or its number.
        /// </summary>
        public ScannerTaskStatus GetScannerTaskStatus(int taskId) =>
            JsonConvert.DeserializeObject<ScannerTaskStatus>(Send(HttpMethod.Get, $"api/tasks/{taskId}/status"));

        /// <summary>
        /// Blocks until the call finishes. SendAsync uses ConfigureAwait(false), so its
        /// continuations do not need the caller's synchronization context while the caller waits.
        /// </summary>
        private string Send(HttpMethod method, string path, object body = null) => SendAsync(method, path, body).GetAwaiter().GetResult();

        private async Task<string> SendAsync(HttpMethod method, string path, object body = null)
        {
            LegacyLogger.LogDebug("{0} {1}", method, path);
            var request = new HttpRequestMessage(method, new Uri(new Uri(WebApiConfig.Server.BaseAddress), path));
            if (body != null)
            {
                // Byte arrays, as in SendFile, go out unchanged; every other body is serialized as
                // UTF-8 JSON with a StringEnumConverter.
                request.Content = body is byte[] bytes
                    ? new ByteArrayContent(bytes)
                    : new StringContent(JsonConvert.SerializeObject(body, new StringEnumConverter()), Encoding.UTF8, "application/json");
            }

            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
            {
                // The body is read before the status check so that the exception message can
                // include what the server returned.
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{method} {path} failed: {(int)response.StatusCode} {text}");
                }

                return text;
            }
        }
    }
}
