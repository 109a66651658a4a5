/*
 * Static file logger. Each public method formats its message and hands it straight to Write. Write
 * adds a timestamp, the level, the thread id and the calling method's type and name, then appends
 * one line to a file in the application base directory named after the entry assembly. The file is
 * opened and closed for every line, under a lock shared by all threads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Taltatec.Vanguard.Infrastructure.Logging
{
    /// <summary>
    /// Writes timestamped lines to a log file beside the executable; the method name comes from the caller's stack frame.
    /// </summary>
    public static class LegacyLogger
    {
        /// <summary>
        /// Serializes writers within this process so lines from different threads are not
        /// interleaved.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// Uses the fallback file name when there is no managed entry assembly.
        /// </summary>
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            (Assembly.GetEntryAssembly()?.GetName().Name ?? "Taltatec.Vanguard") + ".log");

        public static void LogDebug(string format, params object[] args) => Write("DEBUG", Format(format, args));

        public static void LogInfo(string format, params object[] args) => Write("INFO", Format(format, args));

        public static void LogError(string message) => Write("ERROR", message);

        public static void LogError(Exception exception) => Write("ERROR", exception.ToString());

        public static void LogError(string message, Exception exception) => Write("ERROR", message + " " + exception);

        public static void LogDebugMethodStart() => Write("DEBUG", "Start");

        public static void LogDebugMethodStart(string format, params object[] args) => Write("DEBUG", "Start. " + Format(format, args));

        public static void LogDebugMethodEnd() => Write("DEBUG", "End");

        public static void LogDebugMethodInfo(string message) => Write("DEBUG", message);

        public static void LogDebugMethodTime(long milliseconds) => Write("DEBUG", $"Time: {milliseconds} ms");

        public static void LogDebugMethodWithSpecifiedNameStart(string methodName) => Write("DEBUG", methodName + " start");

        public static void LogDebugMethodWithSpecifiedNameEnd(string methodName) => Write("DEBUG", methodName + " end");

        /// <summary>
        /// With no arguments, the text is used as is, so braces in a plain message do not make
        /// string.Format throw.
        /// </summary>
        private static string Format(string format, object[] args) => args.Length == 0 ? format : string.Format(format, args);

        private static void Write(string level, string message)
        {
            // Frame 0 is Write, frame 1 is the public method and frame 2 is its caller. This only
            // names the right method because every public method calls Write directly; adding
            // another layer in between would log the wrong name.
            var method = new StackFrame(2).GetMethod();
            // Gives lines such as "2020-01-31 14:05:09.123 [INFO] [7] Worker.Run: started", with a
            // millisecond timestamp in local time.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Environment.CurrentManagedThreadId}] {method?.DeclaringType?.Name}.{method?.Name}: {message}{Environment.NewLine}";
            lock (Sync)
            {
                // Opens in append mode for each line, and FileShare.ReadWrite lets other readers
                // or writers keep the file open at the same time.
                using (var writer = new StreamWriter(new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    writer.Write(line);
                }
            }
        }
    }
}
