/*
 * Server connection settings read from the configuration file. Every value, including the
 * timeouts, is kept as a string, so parsing and units are left to the code that reads them.
 */
namespace Taltatec.Vanguard.ScanCommon.Models
{
    /// <summary>
    /// The connection to the CRS server.
    /// </summary>
    public class ScannerServiceConfiguration
    {
        /// <summary>
        /// Initialized so a new configuration never starts with a null Server.
        /// </summary>
        public ServerConfiguration Server { get; set; } = new ServerConfiguration();
    }

    public class ServerConfiguration
    {
        public string BaseAddress { get; set; }

        public string SamlCertificatePath { get; set; }

        public string SamlPassword { get; set; }

        public string SamlTokenValidationTimeOut { get; set; }

        public string SamlTokenMaxTimeDifference { get; set; }
    }
}
