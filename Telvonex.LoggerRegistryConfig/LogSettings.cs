namespace Telvonex.LoggerRegistryConfig
{
    /// <summary>
    /// The log settings of one application: whether it logs, and to which file.
    /// </summary>
    public class LogSettings
    {
        public LogSettings(string logFile, bool enable)
        {
            LogFile = logFile;
            IsEnable = enable;
        }

        public string LogFile { get; }

        public bool IsEnable { get; }
    }
}
