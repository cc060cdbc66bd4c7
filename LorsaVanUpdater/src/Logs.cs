using System;
using System.IO;
using System.Text;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// The updater's log: one time-stamped line per call, appended to
    /// &lt;install folder&gt;\Logs\LorsaVanUpdater.log (or the temp folder when that can't be
    /// written). Nothing is written before CreateTextWriter.
    /// </summary>
    public static class Logs
    {
        private const string LogFileName = "LorsaVanUpdater.log";
        /// <summary>
        /// Shared by CreateTextWriter and Write, so the path cannot change while a line is being
        /// appended.
        /// </summary>
        private static readonly object LockObject = new object();
        private static string _logFilePath;

        /// <summary>
        /// Opens the log below <paramref name="directoryPath"/>.
        /// </summary>
        public static void CreateTextWriter(string directoryPath)
        {
            lock (LockObject)
            {
                try
                {
                    string logDirectory = Path.Combine(directoryPath, "Logs");
                    Directory.CreateDirectory(logDirectory);
                    _logFilePath = Path.Combine(logDirectory, LogFileName);
                    // Appending an empty string creates the file if needed and checks that it can
                    // be written; any failure switches to the temp folder.
                    File.AppendAllText(_logFilePath, string.Empty);
                }
                catch (Exception)
                {
                    // The temp folder here is the one of the account running the updater.
                    _logFilePath = Path.Combine(Path.GetTempPath(), LogFileName);
                }
            }
        }

        public static void Info(string message)
        {
            Write(" Info : ", message);
        }

        public static void Error(string message)
        {
            Write(" Error : ", message);
        }

        private static void Write(string level, string message)
        {
            lock (LockObject)
            {
                // Lines written before CreateTextWriter has run are dropped, not buffered.
                if (_logFilePath == null)
                    return;
                try
                {
                    // Uses local time with milliseconds, e.g. "<yyyy-MM-dd HH:mm:ss.fff> Error :
                    // message", one line per call, UTF-8.
                    File.AppendAllText(_logFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + level + message + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception)
                {
                    // The log must never stop the update.
                }
            }
        }
    }
}
