/*
 * Entry point of the scan module process. It requires exactly six command-line arguments,
 * configures the dependency container, and passes the arguments and kernel to ScanModuleContext,
 * which runs the scan. Any unhandled exception is logged with its message, stack trace and source,
 * and the process exits with code 1.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.ScanModule.IoC;

namespace Taltatec.Vanguard.ScanModule
{
    internal static class Program
    {
        private const int NumOfParamsPassedFromScanService = 6;

        [STAThread]
        private static void Main(string[] args)
        {
            var timer = new Stopwatch();
            timer.Start();
            LegacyLogger.LogDebugMethodStart();
            AppDomain.CurrentDomain.UnhandledException += currentDomain_UnhandledException;
            // ThrowException stops WinForms from showing its own error dialog for UI-thread
            // exceptions, so they reach the domain handler registered above.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            
            // The check needs an exact match, so six is the only accepted count and any other
            // count throws.
            if (args.Length != NumOfParamsPassedFromScanService) 
            {
                throw new ArgumentException("Not enough command line arguments!");
            }

            DependencyInjection.Configure();

            Application.Run(new ScanModuleContext(args, DependencyInjection.Kernel));
            timer.Stop();
            LegacyLogger.LogDebugMethodTime(timer.ElapsedMilliseconds);
        }

        static void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            if (ex != null)
            {
                LegacyLogger.LogError(string.Format("Unexpected Scan Service crash with exception - {0}", ex.Message));
                LegacyLogger.LogError(string.Format("StackTrace - {0}", ex.StackTrace));
                LegacyLogger.LogError(string.Format("Source - {0}", ex.Source));
            }
                
            System.Environment.Exit(1);
        }
    }
}
