// Stand-in for the maker's TigerApp.Logging library (not available): lines appended to the log file
// that LogHandler.SetupLogging names; nothing is written before it is set up.
using System;
using System.IO;

namespace TigerApp.Logging
{
    public enum LogLevel
    {
        LogDebug,
        LogInfo,
        LogWarn,
        LogError
    }

    public static class LogHandler
    {
        private static readonly object _lock = new object();
        private static string _logFile;
        private static LogLevel _level;

        public static void SetupLogging(string logFile, LogLevel level)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile)));
            _logFile = logFile;
            _level = level;
        }

        internal static void Write(LogLevel level, string message, Exception ex, string method)
        {
            if (_logFile == null || level < _level)
            {
                return;
            }
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}{5}", DateTime.Now, level, method,
                message, ex == null ? string.Empty : " " + ex, Environment.NewLine);
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(_logFile, line);
                }
            }
            catch (IOException)
            {
            }
        }
    }

    public static class Log
    {
        public static void Debug(string message, string method)
        {
            LogHandler.Write(LogLevel.LogDebug, message, null, method);
        }

        public static void Info(string message, string method)
        {
            LogHandler.Write(LogLevel.LogInfo, message, null, method);
        }

        public static void Warn(string message, Exception ex, string method)
        {
            LogHandler.Write(LogLevel.LogWarn, message, ex, method);
        }

        public static void Error(string message, Exception ex, string method = null)
        {
            LogHandler.Write(LogLevel.LogError, message, ex, method);
        }

        public static void Error(string message, string method)
        {
            LogHandler.Write(LogLevel.LogError, message, null, method);
        }
    }
}
