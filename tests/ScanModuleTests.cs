/*
 * Runs the ScanModule executable as a separate process against a CrsStandIn and checks its
 * effects. Pages.Feeder supplies the sheets, and AddTask registers the scanner and posts a task to
 * get its id. RunScanModule passes that id and the serialized settings on the command line and
 * returns the exit code. The tests then count the pages in the TIFFs written to crs.Output and
 * look for the expected requests in crs.Log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BitMiracle.LibTiff.Classic;
using Taltatec.Vanguard.CRS.BusinessEntities.Capturing;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.ScanCommon.Models;
using Xunit;

namespace Taltatec.Vanguard.Scan.Tests
{
    public class ScanModuleTests
    {
        /// <summary>
        /// Drops blank pages (criterion 1) and starts a new document at each barcode page. AddTask
        /// always puts these settings in the task profile, and RunScanModule uses them when no
        /// settings are passed.
        /// </summary>
        private static readonly ScannerConfigurationSettings BarcodeSettings = new ScannerConfigurationSettings
        {
            ScannerSettings = new ScannerSettings { AreBlankPageDropped = true, BlankPageDropCriteria = 1 },
            DocumentSeparationSettings = new DocumentSeparationSettings { SeparationType = SeparationType.Barcode }
        };

        [Fact]
        public async Task ScansATaskIntoOneTiffADocument()
        {
            using (var crs = new CrsStandIn())
            {
                // Sheets: DOC-1, text, blank, DOC-2, text. The blank sheet is dropped, and each
                // barcode page opens its own document, so DOC-1 = barcode + text = 2 pages and
                // DOC-2 = barcode + text = 2 pages.
                Pages.Feeder("Scanner1", Pages.Page("DOC-1"), Pages.Page(), Pages.Page(text: false), Pages.Page("DOC-2"), Pages.Page());
                var taskId = await AddTask(crs, "Scanner1");

                Assert.Equal(0, RunScanModule(taskId, "Scanner1"));

                Assert.Equal(new[] { 2, 2 }, new[] { "DOC-1", "DOC-2" }.Select(d => PageCount(Path.Combine(crs.Output, $"{taskId}_{d}.tif"))));
                Assert.Contains("\"Status\":\"ProcessingInProgress\",\"TaskId\":" + taskId + ",\"TaskStatus\":\"WaitingForProcessing\"", crs.Log);
                Assert.Contains("\"Status\":\"ProcessingIsFinished\",\"TaskId\":" + taskId + ",\"TaskStatus\":\"Completed\"", crs.Log);
                Assert.Contains($"POST /api/tasks/{taskId}/autostop", crs.Log);
            }
        }

        [Fact]
        public async Task StopsEarlyWhenTheTaskIsSetToCancelRequested()
        {
            using (var crs = new CrsStandIn())
            {
                // The two barcode sheets come first, followed by 18 text sheets. Without a cancel,
                // DOC-2 would get all 19 sheets after its barcode page, so the cap of 15 below
                // shows that the cancel stopped the scan.
                Pages.Feeder("Scanner1", new[] { Pages.Page("DOC-1"), Pages.Page("DOC-2") }.Concat(Enumerable.Range(0, 18).Select(i => Pages.Page())).ToArray());
                var taskId = await AddTask(crs, "Scanner1");
                // The module's log accumulates across runs, so this run's sheets are found by
                // subtracting the earlier count.
                var acquiredBefore = AcquiredSheets();
                var scan = Task.Run(() => RunScanModule(taskId, "Scanner1"));
                // The cancel is sent only after DOC-1 has been reported, so it lands while DOC-2
                // is being scanned.
                CrsStandIn.WaitFor(() => crs.Log.Contains("documentNumber=DOC-1"));
                using (var client = new System.Net.Http.HttpClient())
                {
                    await client.PutAsync(crs.BaseAddress + $"api/tasks/{taskId}/status", new System.Net.Http.StringContent("\"CancelRequested\""));
                }

                Assert.Equal(0, await scan);
                Assert.InRange(PageCount(Path.Combine(crs.Output, $"{taskId}_DOC-2.tif")), 1, 15);
                // No blank sheets are fed here, so every sheet acquired in this run must be in one
                // of the two TIFFs.
                Assert.Equal(AcquiredSheets() - acquiredBefore, PageCount(Path.Combine(crs.Output, $"{taskId}_DOC-1.tif")) + PageCount(Path.Combine(crs.Output, $"{taskId}_DOC-2.tif")));
                Assert.Contains($"POST /api/tasks/{taskId}/autostop", crs.Log);
            }
        }

        [Fact]
        public async Task SeparatorSheetsSplitDocumentsAndAreDropped()
        {
            using (var crs = new CrsStandIn())
            {
                // Sheets: text, SEPARATOR, text, text. This gives documents of 1 and 2 pages with
                // no document number; the separator sheet itself counts in neither.
                Pages.Feeder("Scanner1", Pages.Page(), Pages.Page("SEPARATOR"), Pages.Page(), Pages.Page());
                var taskId = await AddTask(crs, "Scanner1");
                var settings = new ScannerConfigurationSettings
                {
                    ScannerSettings = new ScannerSettings(),
                    DocumentSeparationSettings = new DocumentSeparationSettings { SeparationType = SeparationType.SeparatorSheet }
                };

                Assert.Equal(0, RunScanModule(taskId, "Scanner1", settings));
                Assert.Contains("documentNumber=&pageCount=1&", crs.Log);
                Assert.Contains("documentNumber=&pageCount=2&", crs.Log);
            }
        }

        [Fact]
        public void RefusesAWrongArgumentCount()
        {
            // Five arguments, while RunScanModule always passes six (the task id and five
            // serialized values).
            var process = Process.Start(new ProcessStartInfo(ScanModulePath, "1 2 3 4 5") { UseShellExecute = false, RedirectStandardError = true });
            process.WaitForExit();
            Assert.NotEqual(0, process.ExitCode);
        }

        internal static string ScanModulePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Taltatec.Vanguard.ScanModule.exe");

        internal static async Task<int> AddTask(CrsStandIn crs, string scanner)
        {
            var scannerId = await crs.Api.RegisterScanner(new Scanner { Name = scanner });
            using (var client = new System.Net.Http.HttpClient())
            {
                // The JSON is assembled by hand, and the profile always embeds BarcodeSettings,
                // whatever settings the module is later started with.
                var task = "{\"ScannerId\":" + scannerId + ",\"ScannerProfile\":{\"Settings\":" + Newtonsoft.Json.JsonConvert.SerializeObject(BarcodeSettings)
                    + "},\"ScannerTaskConfiguration\":{}}";
                var response = await client.PostAsync(crs.BaseAddress + "api/tasks", new System.Net.Http.StringContent(task));
                // The response body is the new task's id, parsed as a plain integer.
                return int.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        internal static int RunScanModule(int taskId, string scanner, ScannerConfigurationSettings settings = null)
        {
            // Arguments: the task id, then ScannerData, the separation settings and three false
            // flags, each as quoted XML.
            var arguments = taskId + " " + string.Join(" ", new object[] { new ScannerData { Id = 1, Name = scanner }, settings ?? BarcodeSettings, false, false, false }.Select(Xml));
            var process = Process.Start(new ProcessStartInfo(ScanModulePath, arguments) { UseShellExecute = false });
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>The sheets ScanModule has taken from the feeder so far, as its log tells.</summary>
        private static int AcquiredSheets()
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Taltatec.Vanguard.ScanModule.log");
            // Every "Image acquired" line counts as one sheet; when no log exists yet the count is
            // 0.
            return File.Exists(log) ? File.ReadLines(log).Count(line => line.Contains("Image acquired")) : 0;
        }

        internal static int PageCount(string file)
        {
            using (var tiff = Tiff.Open(file, "r"))
            {
                // Each TIFF directory holds one page.
                return tiff.NumberOfDirectories();
            }
        }

        private static string Xml(object value)
        {
            var writer = new StringWriter();
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from writing
            // its default xmlns attributes.
            namespaces.Add(string.Empty, string.Empty);
            new XmlSerializer(value.GetType()).Serialize(System.Xml.XmlWriter.Create(writer, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }), value, namespaces);
            // Inner quotes are escaped and the whole XML is wrapped in quotes, so each value
            // reaches the module as a single argument.
            return "\"" + writer.ToString().Replace("\"", "\\\"") + "\"";
        }
    }
}
