using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Taltatec.Vanguard.ScanCommon.ApiManager;
using Taltatec.Vanguard.ScanCommon.Helpers;

namespace Taltatec.Vanguard.Scan.Tests
{
    /// <summary>The CRS server stand-in on a free loopback port, with the lines it prints.</summary>
    public sealed class CrsStandIn : IDisposable
    {
        private readonly Process _process;

        public CrsStandIn()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped at once so that
            // CrsServer can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // This is a loopback address because the server refuses any other.
            BaseAddress = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            // Each instance gets a fresh output folder, which Dispose deletes with everything the
            // server wrote.
            Output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            _process = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrsServer.exe"), BaseAddress + " " + Output)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // OutputDataReceived runs on another thread, so Lines is only touched under its lock,
            // as in Log.
            _process.OutputDataReceived += (s, e) => { lock (Lines) Lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            // The first line the server prints comes after it starts listening, so no call is made
            // before that.
            WaitFor(() => Lines.Count > 0);
            // Any configuration left by an earlier run is removed before the helper builds the one
            // used here.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ScannerConfigurationHelper.FileName));
            var helper = new ScannerConfigurationHelper();
            var configuration = helper.GetScannerServiceConfig();
            configuration.Server.BaseAddress = BaseAddress;
            // The configuration is saved as well, so that ScanModule, started as its own process,
            // talks to this server too.
            helper.SetScannerServiceConfiguration(configuration);
            Api = new CrsApiManager { WebApiConfig = configuration, CompressionService = new Infrastructure.Compression.StreamCompressionService() };
        }

        public string BaseAddress { get; }

        public string Output { get; }

        public List<string> Lines { get; } = new List<string>();

        public CrsApiManager Api { get; }

        public string Log
        {
            get
            {
                lock (Lines) return string.Join("\n", Lines);
            }
        }

        /// <summary>
        /// Checks the condition every 50 ms and throws TimeoutException once more than the given
        /// seconds have passed.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed.TotalSeconds > seconds) throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            _process.Kill();
            Directory.Delete(Output, true);
        }
    }
}
