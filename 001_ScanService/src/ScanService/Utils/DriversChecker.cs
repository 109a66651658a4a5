/*
 * Looks up a device's driver version by running a WMI query against Win32_PnPSignedDriver,
 * matching on the exact device name given to the constructor.
 */
using System.Linq;
using System.Management;

namespace Taltatec.Vanguard.ScanService.Utils
{
    /// <summary>
    /// Reads the driver version of a scanner from WMI.
    /// </summary>
    public class DriversChecker
    {
        private readonly string _scannerName;

        public DriversChecker(string scannerName)
        {
            _scannerName = scannerName;
        }

        public string GetDeviceDriverVersion()
        {
            // Single quotes in the name are escaped with a backslash, so a name that contains one
            // stays inside the WQL string literal.
            var query = $"SELECT DriverVersion FROM Win32_PnPSignedDriver WHERE DeviceName = '{_scannerName.Replace("'", "\\'")}'";
            using (var searcher = new ManagementObjectSearcher(query))
            {
                // Only the first matching driver is read; when no device has exactly this name,
                // the result is null.
                return searcher.Get().Cast<ManagementObject>().Select(d => (string)d["DriverVersion"]).FirstOrDefault();
            }
        }
    }
}
