/*
 * Sets up log4net with a rolling file appender under the user's application data folder. It also
 * exposes static helpers that write through one logger named after HSLogHelper. Initialize must
 * run first: it fixes the log path that LogFilePath, LogFolderPath and LatestLogContents read, and
 * attaches the appender to the root so every logger in the repository writes to the file. LogEvent
 * instead forwards to a callback that SetLogBlock installs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net;

namespace Jalsanix.Core
{
    public static class HSLogHelper
    {
        private static string _logFilePath;

        public static string LogFolderPath
        {
            get
            {
                // Null until Initialize has set the path.
                if (string.IsNullOrEmpty(_logFilePath))
                    return null;

                return Path.GetDirectoryName(_logFilePath);
            }
        }

        public static string LogFilePath
        {
            get
            {
                return _logFilePath;
            }
        }

        private static Action<string, Dictionary<string, string>> logBlock;

        public static string LatestLogContents
        {
            get
            {
                string logContents = string.Empty;
                // Any read failure, including a null path before Initialize, yields an empty
                // string rather than an exception.
                try
                {
                    logContents = System.IO.File.ReadAllText(LogFilePath);
                }
                catch (Exception)
                {
                }

                return logContents;
            }
        }

        public static void Initialize()
        {
            string patternLayout = "%date [%thread] %-5level %logger - %message%newline";

            _logFilePath = Path.Combine(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SQLPro\Logs"),
                AppHelper.AppName + ".log"
            );

            var logHierarchy = (Hierarchy)LogManager.GetRepository();

            var fileAppender = new RollingFileAppender();

            // MinimalLock holds the file open only while writing, which lets other readers such as
            // LatestLogContents open it between writes.
            fileAppender.LockingModel = new FileAppender.MinimalLock();

            fileAppender.AppendToFile = true;
            // Composite rolls the file both daily, per the yyyyMMdd pattern, and when it passes
            // 15000KB, keeping up to 14 backups. StaticLogFileName keeps the active file under the
            // same name.
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Composite;
            fileAppender.MaxSizeRollBackups = 14;
            fileAppender.MaximumFileSize = "15000KB";
            fileAppender.DatePattern = "yyyyMMdd";
            fileAppender.Layout = new PatternLayout();
            fileAppender.File = _logFilePath;
            fileAppender.StaticLogFileName = true;

            var layout = new PatternLayout();
            layout.ConversionPattern = patternLayout;
            layout.ActivateOptions();
            fileAppender.Layout = layout;
            // ActivateOptions applies the properties set above, so it must come after them and
            // before the appender is added to the root.
            fileAppender.ActivateOptions();

            logHierarchy.Root.AddAppender(fileAppender);

            int devMode = 0;
            Environment.GetCommandLineArgs();

            if (devMode != 0)
            {
                var consoleAppender = new ConsoleAppender
                {
                    Name = "ConsoleAppender"
                };

                var patternLayoutConsole = new PatternLayout();
                patternLayoutConsole.ConversionPattern = patternLayout;
                patternLayoutConsole.ActivateOptions();

                consoleAppender.Layout = patternLayoutConsole;
                consoleAppender.ActivateOptions();
                logHierarchy.Root.AddAppender(consoleAppender);
            }

            // Level All lets every message through, and setting Configured marks the hierarchy as
            // configured.
            logHierarchy.Root.Level = log4net.Core.Level.All;
            logHierarchy.Configured = true;
        }

        #region "Public Static Functions"

        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }

        public static void SetLogBlock(Action<string, Dictionary<string, string>> _logBlock)
        {
            logBlock = _logBlock;
        }

        public static void LogInfo(string logMessage)
        {
            // Info, warning and error messages also go to the debugger output; the Format variants
            // write only to log4net.
            Debug.WriteLine("INFO: " + logMessage);

            GetLogger(typeof(HSLogHelper)).Info(logMessage);
        }

        public static void LogInfoFormat(string format, params object[] args)
        {
            GetLogger(typeof(HSLogHelper))
                    .InfoFormat(format, args);
        }

        public static void LogWarning(string logMessage, Exception ex = null)
        {
            Debug.WriteLine("WARN: " + logMessage);

            GetLogger(typeof(HSLogHelper)).Warn(logMessage, ex);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            GetLogger(typeof(HSLogHelper))
                .WarnFormat(format, args);
        }

        public static void LogError(string logMessage, Exception ex = null)
        {
            Debug.WriteLine("ERROR: " + logMessage);

            GetLogger(typeof(HSLogHelper)).Error(logMessage, ex);
        }

        public static void LogEvent(string eventName, Dictionary<string, string> eventDetails = null)
        {
            // Calls the delegate stored by SetLogBlock, so SetLogBlock must have been called first
            // or this throws NullReferenceException.
            logBlock(eventName, eventDetails);
        }

        #endregion
    }
}
