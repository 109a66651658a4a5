/*
 * Holds the names of the process, memory and .NET CLR memory performance counter categories and
 * their counters, the scan module executable name with and without its extension, and the _Total
 * instance name, all as compile-time string constants.
 */
namespace Taltatec.Vanguard.ScanService
{
    public class Constants
    {
        public const string AvailableMBytesCounterName = "Available MBytes";
        public const string ScanModuleName = "Taltatec.Vanguard.ScanModule.exe";
        public const string ScanModuleNameWithoutExt = "Taltatec.Vanguard.ScanModule";
        public const string ProcessCategoryName = "Process";
        public const string MemoryCategoryName = "Memory";
        public const string NetClrMemoryCategoryName = ".NET CLR Memory";
        public const string ProcessorTimeCounterName = "% Processor Time";
        public const string BytesInAllHeapsCounterName = "# Bytes in all Heaps";
        public const string ThreadCountCounterName = "Thread Count";
        public const string WorkingSetCounterName = "Working Set";
        public const string VirtualBytesCounterName = "Virtual Bytes";
        public const string Total = "_Total";
    }
}
