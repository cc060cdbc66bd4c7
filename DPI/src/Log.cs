using System;
using NLog;
using SOLRELIO.Common;

namespace SOLRELIO
{
    /// <summary>
    /// Application log, written through NLog (targets and levels come from NLog.config).
    /// Messages carry the calling thread and source where the caller gives them; audit entries
    /// go to the logger named "AuditLog".
    /// </summary>
    public static class Log
    {
        #region Fields

        /// <summary>
        /// Both loggers are fetched once by name. NLog.config rules select targets by these names.
        /// </summary>
        private static readonly Logger _Logger = LogManager.GetLogger("SOLRELIO");
        private static readonly Logger _AuditLogger = LogManager.GetLogger("AuditLog");

        #endregion

        #region Info / Debug / Error / Fatal

        public static void Info(string message)
        {
            _Logger.Info(message);
        }

        public static void Info(int threadId, string source, string message, params object[] args)
        {
            _Logger.Info(Compose(threadId, source, message, args));
        }

        public static void Debug(string message)
        {
            _Logger.Debug(message);
        }

        public static void Debug(int threadId, string source, string message, params object[] args)
        {
            _Logger.Debug(Compose(threadId, source, message, args));
        }

        public static void Error(string message)
        {
            _Logger.Error(message);
        }

        public static void Error(int threadId, string source, string message, params object[] args)
        {
            _Logger.Error(Compose(threadId, source, message, args));
        }

        public static void Fatal(string message)
        {
            _Logger.Fatal(message);
        }

        public static void Fatal(int threadId, string source, string message, params object[] args)
        {
            _Logger.Fatal(Compose(threadId, source, message, args));
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Passing the exception separately keeps it as the event's exception, so layouts can
        /// render its stack trace.
        /// </summary>
        public static void ErrorException(string message, Exception exception)
        {
            _Logger.Error(exception, message);
        }

        public static void ErrorException(int threadId, string source, string message, Exception exception)
        {
            // Null args mean the message is never used as a format string, so any braces in it are
            // written as they are.
            _Logger.Error(exception, Compose(threadId, source, message, null));
        }

        public static void FatalException(int threadId, string source, string message, Exception exception)
        {
            _Logger.Fatal(exception, Compose(threadId, source, message, null));
        }

        #endregion

        #region Messages

        /// <summary>
        /// Logs a message that tells of an exception met and handled by the caller.
        /// </summary>
        public static void WriteExceptionMessage(string message)
        {
            _Logger.Error(message);
        }

        public static void WriteErrorMessage(string message)
        {
            _Logger.Error(message);
        }

        public static void WriteMessage(int threadId, string source, string message)
        {
            _Logger.Info(Compose(threadId, source, message, null));
        }

        /// <summary>
        /// Marks the entry into a block of code.
        /// </summary>
        public static void EnterBlockMessage(string message)
        {
            // Trace level, so these entries appear only when NLog.config enables Trace.
            _Logger.Trace(message);
        }

        /// <summary>
        /// Marks the exit from a block of code.
        /// </summary>
        public static void LeaveBlockMessage(string message)
        {
            _Logger.Trace(message);
        }

        #endregion

        #region Audit log

        /// <summary>
        /// Writes an audit trail entry: who did what to which device tag.
        /// </summary>
        public static void AuditLog(string userName, string tag, string action, EventCategories category)
        {
            // The user, tag and category travel as event properties, so layouts read them through
            // ${event-properties:UserName} and similar.
            LogEventInfo entry = new LogEventInfo(LogLevel.Info, _AuditLogger.Name, action);
            entry.Properties["UserName"] = userName;
            entry.Properties["Tag"] = tag;
            entry.Properties["Category"] = category;
            _AuditLogger.Log(entry);
        }

        #endregion

        #region Helpers

        private static string Compose(int threadId, string source, string message, object[] args)
        {
            // Formatting happens only when args are given, so literal braces without args pass
            // through. With args, a brace mismatch makes string.Format throw to the caller.
            if (args != null && args.Length > 0)
            {
                message = string.Format(message, args);
            }
            // For example, threadId 7, source "App.Run", message "x={0}" and arg 5 give "[7]
            // App.Run: x=5".
            return string.Format("[{0}] {1}: {2}", threadId, source, message);
        }

        #endregion
    }
}
