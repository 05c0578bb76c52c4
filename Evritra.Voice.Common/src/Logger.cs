/*
 * Sends each log line from any caller through one lazily created instance to log4net's root
 * logger, which LoadConfig2 points at a single size-rolling file. Until LoadConfig2 has stored the
 * hierarchy, SetLevel returns at once, so RefreshLogLevel changes nothing. All level methods
 * funnel into Write, which prefixes the text with "[cls::method]" and passes it on only if the
 * root level admits it.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Process-wide log over log4net. LoadConfig2 sets the file and the level; the level can be
    /// raised later through the "LogLevel" value of the settings' product section.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Lazy's default thread-safe mode builds the single instance once, even when several
        /// threads first ask for it together.
        /// </summary>
        private static readonly Lazy<Logger> _instance = new Lazy<Logger>(() => new Logger());
        /// <summary>
        /// Bound to the Logger type, so all lines share one logger name and the caller shows only
        /// in the prefix Write adds.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(Logger));
        private Hierarchy _hierarchy;

        public static Logger Instance => _instance.Value;

        private Logger()
        {
        }

        /// <summary>
        /// Logs to filePath (rolling by size) under appName, at level (OFF, FATAL, ERROR, WARN,
        /// INFO, DEBUG, ALL).
        /// </summary>
        public void LoadConfig2(string filePath, string appName, string level)
        {
            // The repository of this assembly is the one _log writes to; casting it to Hierarchy
            // gives access to Root and LevelMap.
            _hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Logger).Assembly);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var layout = new PatternLayout($"%date [%thread] %-5level {appName} %message%newline");
            layout.ActivateOptions();
            // Rolls at 10 MB and keeps up to five numbered backups, while StaticLogFileName keeps
            // filePath as the name of the live file.
            var appender = new RollingFileAppender
            {
                File = filePath,
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                Layout = layout,
            };
            appender.ActivateOptions();
            // Clearing first makes a repeated LoadConfig2 replace the target instead of adding a
            // second appender that would write each line twice.
            _hierarchy.Root.RemoveAllAppenders();
            _hierarchy.Root.AddAppender(appender);
            // Must follow the assignment of _hierarchy, or SetLevel would return without effect.
            SetLevel(level);
            _hierarchy.Configured = true;
        }

        /// <summary>
        /// Takes the level from the settings, where one is stored.
        /// </summary>
        public void RefreshLogLevel()
        {
            string level = ClientConfigManager.Instance.Read(ConfigStrings.ProductSection, "LogLevel");
            if (!string.IsNullOrEmpty(level))
            {
                SetLevel(level);
            }
        }

        private void SetLevel(string level)
        {
            if (_hierarchy == null)
            {
                return;
            }
            // A name LevelMap does not know gives null, which turns logging off: "WARN" admits
            // Warn and above, "XYZ" silences everything.
            _hierarchy.Root.Level = _hierarchy.LevelMap[level] ?? Level.Off;
            _hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A plain string message binds to the format overload with no arguments, since string to
        /// string beats string to object, and Format returns it unchanged.
        /// </summary>
        public void Debug(string cls, string method) => Write(Level.Debug, cls, method, null);
        public void Debug(string cls, string method, object msg) => Write(Level.Debug, cls, method, msg?.ToString());
        public void Debug(string cls, string method, string format, params object[] args) => Write(Level.Debug, cls, method, Format(format, args));

        public void Info(string cls, string method) => Write(Level.Info, cls, method, null);
        public void Info(string cls, string method, object msg) => Write(Level.Info, cls, method, msg?.ToString());
        public void Info(string cls, string method, string format, params object[] args) => Write(Level.Info, cls, method, Format(format, args));

        public void Warn(string cls, string method) => Write(Level.Warn, cls, method, null);
        public void Warn(string cls, string method, object msg) => Write(Level.Warn, cls, method, msg?.ToString());
        public void Warn(string cls, string method, string format, params object[] args) => Write(Level.Warn, cls, method, Format(format, args));

        public void Error(string cls, string method) => Write(Level.Error, cls, method, null);
        public void Error(string cls, string method, object msg) => Write(Level.Error, cls, method, msg?.ToString());
        public void Error(string cls, string method, string format, params object[] args) => Write(Level.Error, cls, method, Format(format, args));

        public void Fatal(string cls, string method) => Write(Level.Fatal, cls, method, null);
        public void Fatal(string cls, string method, object msg) => Write(Level.Fatal, cls, method, msg?.ToString());
        public void Fatal(string cls, string method, string format, params object[] args) => Write(Level.Fatal, cls, method, Format(format, args));

        /// <summary>
        /// A text with no arguments is logged as it is, so braces in it (JSON) stay.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (format == null || args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                // Placeholders that do not match the arguments throw; the text is kept and the
                // arguments appended, so "id {2}" with 7 and 8 gives "id {2} 7, 8".
                return format + " " + string.Join(", ", args);
            }
        }

        private void Write(Level level, string cls, string method, string msg)
        {
            if (_log.Logger.IsEnabledFor(level))
            {
                // typeof(Logger) as the boundary type makes log4net skip this wrapper when it
                // finds the calling location; cls "Rec", method "Stop" and a null msg give
                // "[Rec::Stop] ".
                _log.Logger.Log(typeof(Logger), level, $"[{cls}::{method}] {msg}", null);
            }
        }
    }
}
