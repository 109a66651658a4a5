using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using Taltatec.Vanguard.CRS.BusinessEntities.Scanning;
using Taltatec.Vanguard.ScanCommon.Models;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using Taltatec.Vanguard.Infrastructure.Logging;

namespace Taltatec.Vanguard.ScanService.ScanningInstanceManager {

    /// <summary>
    /// Delegate for chose and implementation of scan module instance managers.
    /// This class contains the logic to start and stop processes based on given ScannerTask.
    /// </summary>
    public class ScanModuleScanningInstanceManager : IScanningInstanceManager
    {
        /// <summary>
        /// Gets count of launched scanning instances for current service instance.
        /// </summary>
        public int LaunchedScanningInstancesCount
        {
            get
            {
                lock (_scanModuleProcesses)
                {
                    return _scanModuleProcesses.Count;
                }
            }
        }

        /// <summary>
        /// Starts a new scanning process.
        /// </summary>
        /// <param name="task">The data for the task of the scan.</param>
        /// <param name="taskScanner">The data of the used scanner.</param>
        /// <param name="onScanningEndAction">The action that should be performed when ScanModule process for the scanning finishes.</param>
        public void StartNewScanning(ScannerTaskEntity task, Scanner taskScanner, Action onScanningEndAction)
        {
            Process scanModuleProcess = new Process();
            scanModuleProcess.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.ScanModuleName);
            scanModuleProcess.StartInfo.Arguments = task.ScannerTaskId.ToString(CultureInfo.CurrentCulture)
                + " \"" + BuildXmlString(new ScannerData
                {
                    Id = taskScanner.Id,
                    Name = taskScanner.Name
                }) + "\""
                + " \"" + BuildXmlString(task.ScannerProfile.Settings) + "\""
                + " \"" + BuildXmlString(task.ScannerTaskConfiguration.IsInsertAction) + "\""
                + " \"" + BuildXmlString(task.ScannerTaskConfiguration.IsAttachment) + "\""
                + " \"" + BuildXmlString(task.ScannerTaskConfiguration.IsAdminSuspend) + "\"";
            scanModuleProcess.StartInfo.UseShellExecute = false;
            scanModuleProcess.EnableRaisingEvents = true;

            scanModuleProcess.Exited += (sender, args) =>
            {
                if(scanModuleProcess.ExitCode != 0)
                {
                    onScanningEndAction();
                }
                lock (_scanModuleProcesses)
                {
                    scanModuleProcess.Dispose();
                    _scanModuleProcesses.Remove(task.ScannerTaskId);
                }
            };

            // the process may exit before it is added: its Exited handler waits for the lock
            lock (_scanModuleProcesses)
            {
                scanModuleProcess.Start();
                _scanModuleProcesses.Add(task.ScannerTaskId, scanModuleProcess);
            }
        }

        /// <summary>
        /// Determines whether a scanning process for a given scannerTask is already running.
        /// </summary>
        /// <param name="scannerTaskId">The scannerTaskId.</param>
        /// <returns>True if the scannerTask has an active scanning process, otherwise false.</returns>
        public bool IsScanningLaunchedForScannerTask(int scannerTaskId)
        {
            lock (_scanModuleProcesses)
            {
                return _scanModuleProcesses.Keys.Contains(scannerTaskId);
            }
        }

        /// <summary>
        /// Deletes all active scanning processes.
        /// </summary>
        public void StopExistingLaunchedScanning()
        {
            lock (_scanModuleProcesses)
            {
                KillProcesses(_scanModuleProcesses.Values.ToArray());
            }
        }

        private string BuildXmlString<T>(T value)
        {
            var xmlWriterSetting = new XmlWriterSettings { Indent = false, NewLineHandling = NewLineHandling.None, OmitXmlDeclaration = true };
            var stringWriter = new StringWriter();
            var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSetting);
            var xmlNS = new XmlSerializerNamespaces();
            xmlNS.Add(string.Empty, string.Empty);
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(xmlWriter, value, xmlNS);
            // escape for use inside a quoted command-line argument
            var escaped = Regex.Replace(stringWriter.ToString(), @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }

        /// <summary>
        /// Kill scanning process
        /// </summary>
        /// <param name="processes">The processes collection.</param>
        private void KillProcesses(Process[] processes)
        {
            foreach (var p in processes)
            {
                try
                {
                    p.Kill();
                    LegacyLogger.LogDebug("Process with name: {0} was killed", p.ProcessName);
                }
                catch (Win32Exception ex)
                {
                    LegacyLogger.LogError("Couldn't kill process", ex);
                }
            }
        }

        /// <summary>
        /// Map of active scanning processes.
        /// Key is the ScannerTask.Id and the value is the scanning process.
        /// </summary>
        private readonly Dictionary<int, Process> _scanModuleProcesses = new Dictionary<int, Process>();
    }
}
