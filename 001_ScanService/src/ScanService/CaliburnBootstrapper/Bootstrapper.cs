/*
 * Hosts the Caliburn.Micro application on a Ninject kernel. Configure builds the kernel from an
 * XML module file plus the bindings in code, GetInstance resolves every requested type through it,
 * and OnStartup shows the main scan view model as the root window. Configure must run before
 * GetInstance, because the kernel field stays null until then.
 */
using System;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.ScanManager;
using Taltatec.Vanguard.ScanCommon.SeparatorRecognizer;
using Taltatec.Vanguard.ScanService.ScanningInstanceManager;
using Taltatec.Vanguard.ScanService.TaskDispatch;
using Ninject;
using Ninject.Extensions.Xml;

namespace Taltatec.Vanguard.ScanService.CaliburnBootstrapper
{
    public sealed class Bootstrapper : BootstrapperBase
    {
        private IKernel _kernel;

        public Bootstrapper() : base(true)
        {
            StartRuntime();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewFor<Presentation.ScanMainViewModel>();
        }

        protected override void Configure()
        {
            // Extensions are not loaded automatically; the XML extension module is passed in so
            // that the next line can read bindings from the XML file beside the executable.
            _kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new XmlExtensionModule());
            _kernel.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NinjectModules.xml"));

            _kernel.Bind<IWindowManager>().To<WindowManager>().InSingletonScope();
            _kernel.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();

            _kernel.Bind<IScanTaskDispatcher>().To<ScanTaskDispatcher>();
            _kernel.Bind<IValueResolver>().To<AppConfigValueResolver>();
            _kernel.Bind<ISeparatorRecognizer>().To<SeparatorRecognizer>();

            // The configuration is read once, when the binding is made, by resolving the helper
            // from this same kernel; each CrsApiManager created later gets that value in
            // WebApiConfig.
            _kernel.Bind<IApiManager>().To<CrsApiManager>()
                .WithPropertyValue("WebApiConfig", _kernel.Get<ScannerConfigurationHelper>().GetScannerServiceConfig());

            _kernel.Bind<INativeApi>().To<WinApiHelper>();
            _kernel.Bind<IScanningInstanceManager>().To<ScanModuleScanningInstanceManager>();
        }

        protected override object GetInstance(Type type, string key)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return _kernel.Get(type);
        }
    }
}
