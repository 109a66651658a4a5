using System.Configuration;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Reads the appSettings of the running program's configuration.
    /// </summary>
    public class AppConfigValueResolver : IValueResolver
    {
        public string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
