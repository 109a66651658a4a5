/*
 * Keeps the scanner configuration in one XML file in the application's base directory and re-reads
 * the whole file on every get, so each call sees what was last saved. Every change is a
 * read-modify-write done under one static lock, so updates made inside this process cannot drop
 * each other's changes. Each getter returns a freshly deserialized object, so callers can modify
 * it without affecting the file. A missing file reads as a default configuration.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Reads and writes the scanner configuration file beside the programs.
    /// </summary>
    public class ScannerConfigurationHelper
    {
        public const string FileName = "ScannerConfiguration.xml";

        private static readonly object Sync = new object();
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ScannerConfiguration));
        private readonly string _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);

        public ScannerServiceConfiguration GetScannerServiceConfig()
        {
            // These defaults only keep callers from receiving a null configuration or a null
            // Server; nothing is written back to the file.
            var configuration = Load().ServiceConfiguration ?? new ScannerServiceConfiguration();
            configuration.Server = configuration.Server ?? new ServerConfiguration();
            return configuration;
        }

        public void SetScannerServiceConfiguration(ScannerServiceConfiguration configuration)
        {
            Update(c => c.ServiceConfiguration = configuration);
        }

        public ScannerConfiguration GetScannersConfig() => Load();

        public void AddScannerConfig(Scanner scanner)
        {
            Update(c =>
            {
                // Removing by name first makes a second scanner with the same Name replace the
                // first one instead of duplicating it; the new entry always goes to the end of the
                // list.
                c.Scanners.RemoveAll(s => s.Name == scanner.Name);
                c.Scanners.Add(scanner);
            });
        }

        public void RemoveScannerConfig(string scannerName)
        {
            Update(c => c.Scanners.RemoveAll(s => s.Name == scannerName));
        }

        public WindowsConfiguration GetWindowTitlesConfig() => Load().WindowTitles;

        public WindowsConfiguration GetNoPaperStopWindowTitlesConfig() => Load().NoPaperStopWindowTitles;

        public WindowsConfiguration GetNoPaperRetryWindowTitlesConfig() => Load().NoPaperRetryWindowTitles;

        private ScannerConfiguration Load()
        {
            lock (Sync)
            {
                // Without a file, the result has an empty scanner list and null window title
                // sections, so the window title getters return null.
                if (!File.Exists(_path))
                {
                    return new ScannerConfiguration();
                }

                using (var stream = File.OpenRead(_path))
                {
                    return (ScannerConfiguration)Serializer.Deserialize(stream);
                }
            }
        }

        private void Update(Action<ScannerConfiguration> change)
        {
            lock (Sync)
            {
                // A C# lock can be re-entered on the same thread, so Load may take it again here;
                // holding it across load, change and save is what makes the update atomic.
                var configuration = Load();
                change(configuration);
                using (var stream = File.Create(_path))
                {
                    Serializer.Serialize(stream, configuration);
                }
            }
        }
    }
}
