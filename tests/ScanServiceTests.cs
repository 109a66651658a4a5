/*
 * Tests the ScanService view models and task dispatcher in-process against a CrsStandIn, using a
 * Ninject kernel bound the way the service's bootstrapper binds it. KernelWithFailingApi wraps
 * such a kernel. After a set number of IApiManager resolutions it points later managers at an
 * unknown path, so their CRS calls fail, and the tests check what registration and unregistration
 * leave behind. The dispatcher tests post a task, set the scanner list by hand and wait for
 * ScanModule processes to be launched and finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Ninject;
using Taltatec.Vanguard.Infrastructure.ReferenceData.Enums;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Taltatec.Vanguard.ScanCommon.ScanManager;
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanService.ScanningInstanceManager;
using Taltatec.Vanguard.ScanService.Presentation;
using Taltatec.Vanguard.ScanService.TaskDispatch;
using Xunit;

namespace Taltatec.Vanguard.Scan.Tests
{
    public class ScanServiceTests
    {
        [Fact]
        public async Task RegisteringAndUnregisteringAScanner()
        {
            using (var crs = new CrsStandIn())
            {
                // With no sheets, Feeder only creates an empty Scanner1 folder; the test then
                // expects Scanner1 among ConnectedScanners.
                Pages.Feeder("Scanner1");
                var kernel = BootstrapperKernel();
                var scanners = new BindableCollection<Scanner>();
                var registration = new RegistrationScannerViewModel(scanners, null, null, kernel.Get<IScanManager>(), kernel);
                registration.CurrentScanner = registration.ConnectedScanners.Single(s => s.Name == "Scanner1");

                await registration.RegisterScanner();
                // A fresh CRS hands out id 1 to the first scanner, and both the in-memory list and
                // the saved configuration must hold it.
                Assert.Equal(1, scanners.Single().Id);
                Assert.Equal(1, new ScannerConfigurationHelper().GetScannersConfig().Scanners.Single().Id);
                Assert.Contains("POST /api/scanners/1/capabilities", crs.Log);
                Assert.Contains("PUT /api/scanners/1/status {\"Status\":\"Enabled\"}", crs.Log);

                registration.SelectedScanner = scanners.Single();
                await registration.UnregisterScanner();
                Assert.Empty(scanners);
                Assert.Empty(new ScannerConfigurationHelper().GetScannersConfig().Scanners);
                Assert.Contains("DELETE /api/scanners/1", crs.Log);
                // Unregistering removes the scanner from the registered list only; it is still
                // offered as connected.
                Assert.Contains("Scanner1", registration.ConnectedScanners.Select(s => s.Name));
            }
        }

        [Fact]
        public async Task AFailedStatusUpdateLeavesTheScannerRegisteredAsOnTheCrs()
        {
            using (var crs = new CrsStandIn())
            {
                Pages.Feeder("Scanner1");
                var scanners = new BindableCollection<Scanner>();

                // registered with its capabilities, then the status update fails: rolled back here
                var registration = new RegistrationScannerViewModel(scanners, null, null, BootstrapperKernel().Get<IScanManager>(), new KernelWithFailingApi(2));
                registration.CurrentScanner = registration.ConnectedScanners.Single();
                // The method group is passed as the Func<Task> that the assertion awaits.
                await Assert.ThrowsAnyAsync<Exception>(registration.RegisterScanner); // the error window needs WPF
                Assert.Empty(scanners);
                Assert.Single(registration.ConnectedScanners);

                // unregistered on the CRS, then the status update fails: stays unregistered here
                registration = new RegistrationScannerViewModel(scanners, null, null, BootstrapperKernel().Get<IScanManager>(), new KernelWithFailingApi(4));
                registration.CurrentScanner = registration.ConnectedScanners.Single();
                await registration.RegisterScanner();
                registration.SelectedScanner = scanners.Single();
                await Assert.ThrowsAnyAsync<Exception>(registration.UnregisterScanner);
                // This is the second registration on the same CRS, so the scanner got id 2.
                Assert.Contains("DELETE /api/scanners/2", crs.Log);
                Assert.Empty(scanners);
                Assert.Empty(new ScannerConfigurationHelper().GetScannersConfig().Scanners);
            }
        }

        [Fact]
        public void SavingTheConfigurationStoresItAndClosesTheWindow()
        {
            var configuration = new ScannerServiceConfiguration();
            // This port is never contacted; the test only checks that the address is saved and
            // read back.
            configuration.Server.BaseAddress = "http://127.0.0.1:2/";
            var viewModel = new ServiceConfigurationViewModel(configuration, BootstrapperKernel());
            var closed = false;
            viewModel.CloseRequest += (s, e) => closed = true;
            viewModel.SaveConfiguration();
            Assert.True(closed && viewModel.ConfigWasSaved);
            // A new helper reads the file again, so this checks the stored value and not the view
            // model's copy.
            Assert.Equal("http://127.0.0.1:2/", new ScannerConfigurationHelper().GetScannerServiceConfig().Server.BaseAddress);
        }

        [Fact]
        public async Task DispatcherStartsScanModuleForTheTaskOfAReadyScanner()
        {
            using (var crs = new CrsStandIn())
            {
                Pages.Feeder("Scanner1", Pages.Page("DOC-1"), Pages.Page());
                var taskId = await ScanModuleTests.AddTask(crs, "Scanner1");
                var dispatcher = BootstrapperKernel().Get<IScanTaskDispatcher>();
                // Id 1 matches the id AddTask got when it registered Scanner1 on the fresh CRS.
                dispatcher.Scanners = new BindableCollection<Scanner>(new[] { new Scanner { Id = 1, Name = "Scanner1" } });

                dispatcher.Start();
                // Waiting for 1 and then 0 shows that an instance was launched and that the
                // dispatcher noticed it end.
                CrsStandIn.WaitFor(() => dispatcher.LaunchedScanningInstancesCount == 1);
                CrsStandIn.WaitFor(() => dispatcher.LaunchedScanningInstancesCount == 0);
                Assert.Equal(ScannerStatus.Processing, dispatcher.Scanners.Single().State);
                Assert.Equal(2, ScanModuleTests.PageCount(Path.Combine(crs.Output, $"{taskId}_DOC-1.tif")));
            }
        }

        [Fact]
        public async Task DispatcherLetsGoOfAScanModuleThatFailedWhileTheCrsIsGone()
        {
            // Not in a using block, because the CRS is disposed partway through the test.
            var crs = new CrsStandIn();
            Pages.Feeder("Scanner1", Pages.Page("DOC-1"));
            await ScanModuleTests.AddTask(crs, "Scanner1");
            var dispatcher = BootstrapperKernel().Get<IScanTaskDispatcher>();
            dispatcher.Scanners = new BindableCollection<Scanner>(new[] { new Scanner { Id = 1, Name = "Scanner1" } });

            dispatcher.Start();
            CrsStandIn.WaitFor(() => dispatcher.LaunchedScanningInstancesCount == 1);
            crs.Dispose(); // ScanModule fails without the CRS, and so do the dispatcher's calls when it ends
            // The test finishes only if the dispatcher releases the failed instance despite its
            // own failing CRS calls.
            CrsStandIn.WaitFor(() => dispatcher.LaunchedScanningInstancesCount == 0);
        }

        /// <summary>The kernel as Bootstrapper.Configure binds it, whose IApiManagers after the given number call a path the CRS does not know.</summary>
        private sealed class KernelWithFailingApi : IKernel
        {
            /// <summary>
            /// Each wrapper builds its own inner kernel, so its countdown does not affect other
            /// kernels.
            /// </summary>
            private readonly IKernel _kernel = BootstrapperKernel();
            /// <summary>
            /// Post-decremented on every IApiManager resolution; once it has reached 0, each later
            /// manager is redirected.
            /// </summary>
            private int _workingApis;

            public KernelWithFailingApi(int workingApis) => _workingApis = workingApis;

            public BindingSyntax<T> Bind<T>() => _kernel.Bind<T>();

            public void Load(string path) => _kernel.Load(path);

            /// <summary>
            /// Get&lt;T&gt; and GetService both go through Get(Type), so the countdown applies
            /// however a service is requested.
            /// </summary>
            public T Get<T>() => (T)Get(typeof(T));

            public object GetService(Type serviceType) => Get(serviceType);

            public object Get(Type service)
            {
                var instance = _kernel.Get(service);
                if (instance is IApiManager api && _workingApis-- <= 0)
                {
                    // The manager gets a new configuration whose base address has "unknown/"
                    // appended; the original configuration object is left unchanged.
                    api.WebApiConfig = new ScannerServiceConfiguration { Server = { BaseAddress = api.WebApiConfig.Server.BaseAddress + "unknown/" } };
                }

                return instance;
            }
        }

        /// <summary>The kernel as Bootstrapper.Configure binds it (the Bootstrapper itself needs WPF, which Mono lacks).</summary>
        private static IKernel BootstrapperKernel()
        {
            // Automatic extension loading is off, and the XML module is given explicitly so that
            // NinjectModules.xml can be loaded.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new Ninject.Extensions.Xml.XmlExtensionModule());
            kernel.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NinjectModules.xml"));
            kernel.Bind<IScanTaskDispatcher>().To<ScanTaskDispatcher>();
            kernel.Bind<IValueResolver>().To<AppConfigValueResolver>();
            // The server configuration is read from the file once, when the kernel is built, so a
            // kernel built earlier keeps the address it saw then.
            kernel.Bind<IApiManager>().To<CrsApiManager>().WithPropertyValue("WebApiConfig", kernel.Get<ScannerConfigurationHelper>().GetScannerServiceConfig());
            kernel.Bind<IScanningInstanceManager>().To<ScanModuleScanningInstanceManager>();
            return kernel;
        }
    }
}
