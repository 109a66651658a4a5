using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Xunit;

namespace Taltatec.Vanguard.Scan.Tests
{
    public class CrsApiTests
    {
        [Fact]
        public async Task EachCallReachesTheServer()
        {
            using (var crs = new CrsStandIn())
            {
                var first = await ScanModuleTests.AddTask(crs, "A");
                var second = await ScanModuleTests.AddTask(crs, "B");
                await crs.Api.SaveScannerCapabilities(new CrsScannerCapabilities { ScannerId = 2, HardwareAutoDeskew = true });
                await crs.Api.UpdateScanningStatuses(2, ScannerStatus.Ready);
                // Marking the first task Completed drops it from GetTasks, which lists only tasks
                // still WaitingForProcessing.
                crs.Api.UpdateScanningStatuses(1, ScannerStatus.ProcessingIsFinished, first, ScannerTaskStatus.Completed, null, ScannerBatchStatus.Complete);
                var tiff = TiffHelper.CreateMultiTiff(new[] { Pages.Page() });
                crs.Api.SendFile(second, "D 1", 1, true, tiff);
                crs.Api.NotifyAboutAutoStopScan(second);

                // Only the second task is left waiting, and it belongs to scanner 2, so asking for
                // scanner 1 alone gives nothing.
                Assert.Equal(second, (await crs.Api.GetTasks(new[] { 1, 2 })).Single().ScannerTaskId);
                Assert.Empty(await crs.Api.GetTasks(new[] { 1 }));
                Assert.Equal(tiff, File.ReadAllBytes(Path.Combine(crs.Output, $"{second}_D 1.tif")));
                Assert.Contains("PUT /api/scanners/2/status {\"Status\":\"Ready\"}", crs.Log);
                Assert.Contains("\"HardwareAutoDeskew\":true", crs.Log);
                await crs.Api.UnregisterScanner(new Scanner { Id = 2 });
                await Assert.ThrowsAsync<HttpRequestException>(() => crs.Api.UnregisterScanner(new Scanner { Id = 2 }));
                Assert.Throws<HttpRequestException>(() => crs.Api.GetScannerTaskStatus(99));
            }
        }

        [Fact]
        public async Task ScannerTaskManagerSeesACancelRequest()
        {
            using (var crs = new CrsStandIn())
            {
                var taskId = await ScanModuleTests.AddTask(crs, "A");
                var timers = new ConfigurationHelper(new AppConfigValueResolver());
                using (var manager = new ScanCommon.ScannerTaskManager.ScannerTaskManager(crs.Api, timers))
                {
                    manager.Initialize(taskId);
                    Assert.Equal(ScannerTaskStatus.WaitingForProcessing, manager.Status);
                    using (var client = new HttpClient())
                    {
                        await client.PutAsync(crs.BaseAddress + $"api/tasks/{taskId}/status", new StringContent("\"CancelRequested\""));
                    }

                    // This is not asserted at once; the manager is given up to 10 seconds to see
                    // the new status.
                    CrsStandIn.WaitFor(() => manager.Status == ScannerTaskStatus.CancelRequested, 10);
                }
            }
        }
    }
}
