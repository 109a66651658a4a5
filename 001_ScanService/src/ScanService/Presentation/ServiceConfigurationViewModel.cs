/*
 * Backs the service configuration window. It holds a scanner service configuration, and
 * SaveConfiguration writes it through a helper resolved from the injected kernel, sets
 * ConfigWasSaved and raises CloseRequest so that a subscribed view closes.
 */
using System;

using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Taltatec.Vanguard.ScanService.Interfaces;
using Taltatec.Vanguard.Infrastructure.Logging;

using Ninject;

namespace Taltatec.Vanguard.ScanService.Presentation
{
    public class ServiceConfigurationViewModel : IClosable
    {
        private ScannerServiceConfiguration _configuration;
        private readonly IKernel _kernel;

        public event EventHandler CloseRequest;

        public ServiceConfigurationViewModel(ScannerServiceConfiguration configuration, IKernel kernel)
        {
            _configuration = configuration;
            _kernel = kernel;
        }

        public bool ConfigWasSaved { get; set; }

        public ScannerServiceConfiguration Configuration
        {
            get
            {
                return _configuration;
            }

            set
            {
                // Assigning null is ignored and the previous configuration is kept.
                if (value != null)
                {
                    _configuration = value;
                }
            }
        }

        public void SaveConfiguration()
        {
            LegacyLogger.LogDebugMethodStart();
            _kernel.Get<ScannerConfigurationHelper>().SetScannerServiceConfiguration(Configuration);
            // The flag is set and the close request raised only after the write returns; if the
            // helper throws, neither happens and the window stays open.
            ConfigWasSaved = true;
            OnCloseRequest();
            LegacyLogger.LogDebugMethodEnd();
        }

        private void OnCloseRequest()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = CloseRequest;
            if (handler != null)
            {
                handler.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
