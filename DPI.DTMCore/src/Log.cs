/*
 * Writes log lines to one text file, appending a timestamped line per call. The static constructor
 * sets the default path, and LogPath can be reassigned later. Each level method passes its own
 * label to LogText, which serialises writes inside the process with one lock object.
 */
using System;
using System.IO;
using System.Diagnostics;
using SOLRELIO.Application;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Security.Principal;
using System.Security.AccessControl;

namespace SOLRELIO.DTM
{
    public static class Log
    {


        static Log()
        {
            // The lock object is created here, so it exists before any LogText call can run.
            Lock_Object = new Object();
            LogPath = App.GetAbsoultePath(@"\Logs\Application.log");
        }

        static Object Lock_Object;

        /// <summary>
        /// Reassigning this sends later writes to the new file. Its folder is created on the first
        /// write if the file does not exist yet.
        /// </summary>
        public static string LogPath { get; set; }

        public static void Info(string message)
        {
            LogText(message, " Info : ");
        }
        public static void Error(string message)
        {
            LogText(message, " Error : ");
        }
        public static void Debug(string message)
        {
            LogText(message, " Debug : ");
        }

        /// <summary>
        /// Only exc.Message is appended. The stack trace and any inner exceptions are not logged.
        /// </summary>
        public static void ErrorException(string message, Exception exc)
        {
            LogText(message + " : " + exc.Message, " ErrorException : ");
        }
        internal static void EnterBlockMessage(string message)
        {
            LogText(message, " EnterBlockMessage : ");
        }

        internal static void LeaveBlockMessage(string message)
        {
            LogText(message, " LeaveBlockMessage : ");
        }

        public static void LogText(string message, string type)
        {
            lock (Lock_Object)
            {
                // The folder is created only when the file is missing. CreateDirectory does
                // nothing if the folder already exists.
                if (!File.Exists(LogPath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                }

                // The newline goes before each entry, so the file starts with an empty line and
                // the last entry has no trailing newline. The labels carry their own spaces,
                // giving "machine Info : text".
                File.AppendAllText(LogPath, @Environment.NewLine + $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.ffff}" + " " + Environment.MachineName + type + message);
            }
        }
    }
}
