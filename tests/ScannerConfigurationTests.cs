/*
 * Checks that ScannerConfigurationHelper saves the scanner list and server settings to a file that
 * a new helper reads back, and that a Scanner raises StatusChanged only when its State really
 * changes. The assembly attribute below turns off parallel test runs, because the tests share the
 * configuration file, feeder folders, ScanModule log and CRS ports.
 */
using System;
using System.IO;
using System.Linq;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.EventArgs;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Taltatec.Vanguard.Scan.Tests
{
    public class ScannerConfigurationTests
    {
        [Fact]
        public void ScannersAndServerConfigurationOutliveTheHelper()
        {
            // Deleting the file starts the helper from the missing-configuration case: no scanners
            // and no window titles.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ScannerConfigurationHelper.FileName));
            var missing = new ScannerConfigurationHelper();
            Assert.Empty(missing.GetScannersConfig().Scanners);
            Assert.Null(missing.GetWindowTitlesConfig());
            var configuration = missing.GetScannerServiceConfig();
            configuration.Server.BaseAddress = "http://127.0.0.1:1/";
            missing.SetScannerServiceConfiguration(configuration);
            missing.AddScannerConfig(new Scanner { Id = 3, Name = "A", State = ScannerStatus.Ready });
            missing.AddScannerConfig(new Scanner { Id = 4, Name = "B" });
            // A second "A" with id 5 replaces the first, since the reload below finds just one
            // scanner, (5, "A").
            missing.AddScannerConfig(new Scanner { Id = 5, Name = "A" });
            // Removal goes by name, which leaves only "A".
            missing.RemoveScannerConfig("B");

            var reloaded = new ScannerConfigurationHelper();
            var scanner = Assert.Single(reloaded.GetScannersConfig().Scanners);
            Assert.Equal((5, "A"), (scanner.Id, scanner.Name));
            Assert.Equal("http://127.0.0.1:1/", reloaded.GetScannerServiceConfig().Server.BaseAddress);
        }

        [Fact]
        public void ScannerStateRaisesStatusChangedOnlyOnAChange()
        {
            var scanner = new Scanner { State = ScannerStatus.Ready };
            var raised = 0;
            // A wrong sender adds 100, so it cannot pass for a single correct event.
            scanner.StatusChanged = (sender, e) => raised += e.Scanner == scanner ? 1 : 100;
            // Setting the same value raises nothing; only the change to Processing counts.
            scanner.State = ScannerStatus.Ready;
            scanner.State = ScannerStatus.Processing;
            Assert.Equal(1, raised);
        }
    }
}
