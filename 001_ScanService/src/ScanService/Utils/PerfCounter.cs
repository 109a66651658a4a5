/*
 * Wraps one read-only Windows performance counter, whose instance defaults to the current process
 * name. It also turns byte counts into megabyte text.
 */
using System.Diagnostics;

namespace Taltatec.Vanguard.ScanService.Utils
{
    /// <summary>
    /// One performance counter, of this process unless an instance is given.
    /// </summary>
    public class PerfCounter
    {
        private readonly PerformanceCounter _counter;

        public PerfCounter(string category, string counter) : this(category, counter, Process.GetCurrentProcess().ProcessName)
        {
        }

        public PerfCounter(string category, string counter, string instance)
        {
            // The last argument opens the counter read-only.
            _counter = new PerformanceCounter(category, counter, instance, true);
        }

        /// <summary>
        /// For rate counters, NextValue gives 0 on the first call, so one instance has to be kept
        /// and read repeatedly to get a real value.
        /// </summary>
        public float GetValue() => _counter.NextValue();
    }

    public static class PerfCounterValueConverter
    {
        /// <summary>
        /// Divides by 1024 twice and uses fixed-point format with the culture's default decimals;
        /// 52428800 bytes gives 50 MB, for example "50.00 MB".
        /// </summary>
        public static string ToMegabytesInText(float bytes) => $"{bytes / 1024 / 1024:F} MB";
    }
}
