/*
 * Reads typed settings through an IValueResolver, such as the appSettings reader. Integer settings
 * are required and parsed with the invariant culture, so a missing key or text such as "1,000"
 * throws. Boolean overrides are optional: a missing or empty value gives null, while other text
 * must parse as a boolean. Each call reads the values again, so nothing is cached.
 */
using System.Globalization;
using Taltatec.Vanguard.ScanCommon.ExtImgDllWrapper;
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Reads the settings of the program's configuration.
    /// </summary>
    public class ConfigurationHelper : ITimersConfiguration
    {
        private readonly IValueResolver _valueResolver;

        public ConfigurationHelper(IValueResolver valueResolver)
        {
            _valueResolver = valueResolver;
        }

        public int GetTimerInterval() => GetInt("TimerInterval");

        public int GetCheckForStopScanRequestInterval() => GetInt("CheckForStopScanRequestInterval");

        public int GetNoPaperStopInterval() => GetInt("NoPaperStopInterval");

        public int GetNoPaperRetryInterval() => GetInt("NoPaperRetryInterval");

        /// <summary>
        /// Each flag stays null when its key is absent or empty.
        /// </summary>
        public ScannerCapabilitiesOverrideSettings GetScannerCapabilitiesOverrideSettings()
        {
            return new ScannerCapabilitiesOverrideSettings
            {
                HardwareAutoDeskew = GetBool("HardwareAutoDeskew"),
                HardwareRemoveBlackBorder = GetBool("HardwareRemoveBlackBorder"),
                DriverRemovePunchHole = GetBool("DriverRemovePunchHole")
            };
        }

        /// <summary>
        /// RemoveBlackBorder compares each pixel's channel sum with BlackThreshold * 3, and treats
        /// BlackPercent as the share of a row or column, in percent, that must be dark.
        /// </summary>
        public BorderRemovalSettings GetBorderRemovalSettings()
        {
            return new BorderRemovalSettings
            {
                BlackThreshold = GetInt("BorderRemovalBlackThreshold"),
                BlackPercent = GetInt("BorderRemovalBlackPercent")
            };
        }

        /// <summary>
        /// A missing key passes null to int.Parse and throws; the invariant culture makes parsing
        /// independent of the machine's locale.
        /// </summary>
        private int GetInt(string key) => int.Parse(_valueResolver.GetValue(key), CultureInfo.InvariantCulture);

        private bool? GetBool(string key)
        {
            var value = _valueResolver.GetValue(key);
            // bool.Parse accepts "true" or "false" in any letter case, with surrounding spaces,
            // and throws FormatException for other text such as "1".
            return string.IsNullOrEmpty(value) ? (bool?)null : bool.Parse(value);
        }
    }
}
