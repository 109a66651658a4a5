namespace Taltatec.Vanguard.ScanService.Utils
{
    /// <summary>
    /// The performance counters of the ScanModule process.
    /// </summary>
    public class ScanModulePerfCountersCollector
    {
        public string GetMetrics()
        {
            return $"WorkingSet: {Megabytes(Constants.ProcessCategoryName, Constants.WorkingSetCounterName)}\t"
                + $"VirtualBytes: {Megabytes(Constants.ProcessCategoryName, Constants.VirtualBytesCounterName)}\t"
                + $"ThreadsCount: {Value(Constants.ProcessCategoryName, Constants.ThreadCountCounterName)}\t"
                + $".Net CLR Memory(Bytes in all heaps): {Megabytes(Constants.NetClrMemoryCategoryName, Constants.BytesInAllHeapsCounterName)}\t"
                + $"CPU: {Value(Constants.ProcessCategoryName, Constants.ProcessorTimeCounterName) / System.Environment.ProcessorCount:F}%";
        }

        private static float Value(string category, string counter) => new PerfCounter(category, counter, Constants.ScanModuleNameWithoutExt).GetValue();

        private static string Megabytes(string category, string counter) => PerfCounterValueConverter.ToMegabytesInText(Value(category, counter));
    }
}
