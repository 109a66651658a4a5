/*
 * Builds one static Ninject container at startup and exposes it for lookups. Configure loads the
 * XML extension module, then the module definitions in NinjectModules.xml from the application
 * base directory, then the code bindings, and finally passes the kernel to ServiceProvider.
 * Resolve reads the same Kernel field, so Configure must run first.
 */
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.ScannerTaskManager;
using Taltatec.Vanguard.ScanCommon.SeparatorRecognizer;
using Ninject;
using Ninject.Extensions.Xml;
using Taltatec.Vanguard.Infrastructure;
using Taltatec.Vanguard.Infrastructure.Compression;
using Ninject.Modules;
using System.IO;
using Taltatec.Vanguard.ScanCommon.ScanManager;


namespace Taltatec.Vanguard.ScanModule.IoC
{
    public class DependencyInjection
    {
        /// <summary>
        /// Stays null until Configure runs, and each call to Configure replaces it with a new
        /// kernel.
        /// </summary>
        public static IKernel Kernel;

        /// <summary>
        /// Configures dependency container
        /// </summary>
        public static void Configure()
        {
            INinjectModule[] modules =
            {
                new XmlExtensionModule()
            };

            // Automatic extension loading is turned off, so the XML extension takes effect only
            // because it is passed in explicitly above.
            var settings = new NinjectSettings { LoadExtensions = false };

            Kernel = new StandardKernel(settings, modules);
            Kernel.Load(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"NinjectModules.xml"));

            Kernel.Bind<IValueResolver>().To<AppConfigValueResolver>();
            Kernel.Bind<IImagePostProcessor>().To<CapturedImageProcessor>();
            Kernel.Bind<IStreamCompressionService>().To<StreamCompressionService>();
            Kernel.Bind<IImageCompressionService>().To<ImageCompressionService>();
            // Both property values are resolved once, here, so the IStreamCompressionService
            // binding above must come first, and every CrsApiManager receives these same two
            // objects.
            Kernel.Bind<IApiManager>().To<CrsApiManager>()
                .WithPropertyValue("WebApiConfig", Kernel.Get<ScannerConfigurationHelper>().GetScannerServiceConfig())
                .WithPropertyValue("CompressionService", Kernel.Get<IStreamCompressionService>());
            Kernel.Bind<ISeparatorRecognizer>().To<SeparatorRecognizer>();
            Kernel.Bind<IScannerTaskManager>().To<ScannerTaskManager>();
            Kernel.Bind<ITimersConfiguration>().To<ConfigurationHelper>();
            Kernel.Bind<INativeApi>().To<WinApiHelper>();


            // Runs only after all bindings are registered, so ServiceProvider never sees a partly
            // configured kernel.
            ServiceProvider.SetContainer(Kernel);
        }

        /// <summary>
        /// Resolves instances of a specific type from the dependency container
        /// </summary>
        /// <typeparam name="T">Type to search</typeparam>
        /// <returns>Instance of a specific type</returns>
        public static T Resolve<T>()
        {
            // Requires Configure to have run first, otherwise Kernel is null and this throws
            // NullReferenceException.
            return Kernel.Get<T>();
        }
    }
}
