using System;
using System.IO;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Appends timestamped lines to ObvoFen_debug.log in the temp folder while IsDebug is on.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType
        {
            None
        }

        private static readonly object logLock = new object();

        public static bool IsDebug { get; set; }

        private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "ObvoFen_debug.log");

        public static void LogDebugMessage(string message, IndentType indent = IndentType.None)
        {
            try
            {
                lock (logLock)
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // A log that can't be written must not stop the app.
            }
        }
    }
}
