/*
 * Process-wide logger whose enable flag and file path come from a registry key. Init records the
 * key and the name and loads the settings. The Settings setter stores a change under the same key
 * before using it. Each level method builds a timestamped line and appends it to the file under
 * one lock. Lines are discarded while settings are missing, disabled or lack a file path.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Telvonex.LoggerRegistryConfig
{
    /// <summary>
    /// The applications' log. Each application's settings (enabled, log file) live in the registry
    /// under HKLM\SOFTWARE\Telvonex Communications\Logging\&lt;key&gt;; <see cref="Init"/> reads them
    /// and setting <see cref="Settings"/> writes them. Until Init, and while logging is disabled,
    /// every call does nothing.
    /// </summary>
    public static class Log
    {
        public const string RegistryPath = @"SOFTWARE\Telvonex Communications\Logging\";
        private const string LogFileValue = "LogFile";
        private const string EnableValue = "Enable";

        /// <summary>
        /// Serializes folder creation and file appends across this process's threads.
        /// </summary>
        private static readonly object Sync = new object();
        private static string registryKey;
        private static string logName;
        private static LogSettings settings;

        public static LogSettings Settings
        {
            get { return settings; }
            set
            {
                // With no key recorded yet, the new settings apply in memory only.
                if (registryKey != null)
                {
                    using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath + registryKey))
                    {
                        // A null file is stored as an empty string; a later Init reads that back,
                        // and Write treats it as no logging.
                        key.SetValue(LogFileValue, value.LogFile ?? string.Empty, RegistryValueKind.String);
                        // Stored as DWORD 1 or 0, the form that Init reads back through
                        // Convert.ToInt32.
                        key.SetValue(EnableValue, value.IsEnable ? 1 : 0, RegistryValueKind.DWord);
                    }
                }

                settings = value;
            }
        }

        /// <summary>
        /// Reads the settings stored for the application's key; without any, the application logs
        /// nothing and its log file would be %ProgramData%\Telvonex Communications\Logs\&lt;name&gt;.log.
        /// </summary>
        public static void Init(string key, string name)
        {
            registryKey = key;
            logName = name;
            var logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Telvonex Communications", "Logs", name + ".log");
            var enable = false;
            // OpenSubKey returns null when the key is absent, which keeps the defaults: disabled,
            // with the computed path.
            using (var regKey = Registry.LocalMachine.OpenSubKey(RegistryPath + key))
            {
                if (regKey != null)
                {
                    logFile = regKey.GetValue(LogFileValue, logFile) as string;
                    // Any nonzero value enables logging; a string value such as "1" is parsed by
                    // Convert.ToInt32 too.
                    enable = Convert.ToInt32(regKey.GetValue(EnableValue, 0)) != 0;
                }
            }

            settings = new LogSettings(logFile, enable);
        }

        public static void Debug(string message) => Write("DEBUG", message, null);

        public static void Debug(string format, params object[] args) => Write("DEBUG", Format(format, args), null);

        public static void Debug(string message, Exception exception) => Write("DEBUG", message, exception);

        public static void Info(string message) => Write("INFO", message, null);

        public static void Info(string format, params object[] args) => Write("INFO", Format(format, args), null);

        public static void Info(string message, Exception exception) => Write("INFO", message, exception);

        public static void Warn(string message) => Write("WARN", message, null);

        public static void Warn(string format, params object[] args) => Write("WARN", Format(format, args), null);

        public static void Warn(string message, Exception exception) => Write("WARN", message, exception);

        public static void Error(string message) => Write("ERROR", message, null);

        public static void Error(string format, params object[] args) => Write("ERROR", Format(format, args), null);

        public static void Error(string message, Exception exception) => Write("ERROR", message, exception);

        /// <summary>
        /// With no args the format is returned untouched, so braces in it are never parsed.
        /// </summary>
        private static string Format(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(format, args);

        private static void Write(string level, string message, Exception exception)
        {
            // Read once, so a concurrent Settings change cannot swap the object between the check
            // and the write.
            var current = settings;
            if (current == null || !current.IsEnable || string.IsNullOrEmpty(current.LogFile))
            {
                return;
            }

            // The level is padded to five characters, so INFO and WARN line up with DEBUG and
            // ERROR.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level,-5} [{logName}] {message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            try
            {
                lock (Sync)
                {
                    // The folder is created on each write, so a deleted folder comes back;
                    // GetFullPath resolves a relative path against the current directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(current.LogFile)));
                    File.AppendAllText(current.LogFile, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // A log line that can't be written is dropped; logging never stops the caller.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
