/*
 * Builds one tab-separated text line of memory, thread and CPU figures for the process instance
 * named Constants.ScanModuleNameWithoutExt. The memory and thread counters are opened and disposed
 * on each GetMetrics call. The CPU counter is kept in a static field, so it is shared by every
 * collector instance and keeps its previous sample between calls.
 */
using System.Diagnostics;

namespace Taltatec.Vanguard.ScanService.Utils
{
    /// <summary>
    /// The performance counters of the ScanModule process.
    /// </summary>
    public class ScanModulePerfCountersCollector
    {
        /// <summary>Kept between calls: a rate counter's first read is always 0.</summary>
        private static PerfCounter _cpuCounter;

        public string GetMetrics()
        {
            // Created on the first call only, so the CPU figure of that first call is 0; later
            // calls report usage since the previous call.
            _cpuCounter = _cpuCounter ?? new PerfCounter(Constants.ProcessCategoryName, Constants.ProcessorTimeCounterName, Constants.ScanModuleNameWithoutExt);
            // The raw processor-time value is divided by the core count, so 200 on a 4-core
            // machine is shown as 50.00%.
            return $"WorkingSet: {Megabytes(Constants.ProcessCategoryName, Constants.WorkingSetCounterName)}\t"
                + $"VirtualBytes: {Megabytes(Constants.ProcessCategoryName, Constants.VirtualBytesCounterName)}\t"
                + $"ThreadsCount: {Value(Constants.ProcessCategoryName, Constants.ThreadCountCounterName)}\t"
                + $".Net CLR Memory(Bytes in all heaps): {Megabytes(Constants.NetClrMemoryCategoryName, Constants.BytesInAllHeapsCounterName)}\t"
                + $"CPU: {_cpuCounter.GetValue() / System.Environment.ProcessorCount:F}%";
        }

        /// <summary>
        /// Opens a new counter for each reading and disposes it right after; the value is taken
        /// from that single NextValue call.
        /// </summary>
        private static float Value(string category, string counter)
        {
            using (var performanceCounter = new PerformanceCounter(category, counter, Constants.ScanModuleNameWithoutExt, true))
            {
                return performanceCounter.NextValue();
            }
        }

        /// <summary>
        /// Reads a byte-valued counter and formats it through PerfCounterValueConverter, for
        /// example as "50.00 MB".
        /// </summary>
        private static string Megabytes(string category, string counter) => PerfCounterValueConverter.ToMegabytesInText(Value(category, counter));
    }
}
