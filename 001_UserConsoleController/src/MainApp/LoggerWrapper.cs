using System;
using VideoOS.Diagnostics.Logging;
using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator.MainApp
{
    /// <summary>
    /// Logger must derive from <see cref="MarshalByRefObject"/> in order to follow lifetime of parent objects. 
    /// </summary>
    [Serializable]
    public class LoggerWrapper : MarshalByRefObject, ILogger
    {
        private readonly Func<string> _logFileProvider;
        private readonly VideoOS.Diagnostics.Logging.ILog _log;

        /// <summary>
        /// Gives the object an infinite lifetime lease by returning null.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoted instance never expires, so a logger passed across
            // application domains keeps working for the whole process lifetime.
            return null;
        }

        /// <summary>
        /// Wrapps the <see cref="VideoOS.Diagnostics.Logging.ILog"/> instance into <see cref="ILogger"/> interface
        /// </summary>
        public LoggerWrapper(VideoOS.Diagnostics.Logging.ILog log, Func<string> logFileProvider)
        {
            // logFileProvider may be null, in which case LogFilePath returns null.
            _logFileProvider = logFileProvider;
            _log = log;
        }

        /// <summary>
        /// Writes the debug entry to log file
        /// </summary>
        public void LogDebug(string entry)
        {
            _log.LogDebug(entry);
        }

        /// <summary>
        /// Writes the error entry to log file
        /// </summary>
        public void LogError(string entry)
        {
            _log.LogError(entry);
        }

        /// <summary>
        /// Writes the info entry to log file
        /// </summary>
        public void LogInfo(string entry)
        {
            _log.LogInfo(entry);
        }

        /// <summary>
        /// Writes the warning entry to log file
        /// </summary>
        public void LogWarning(string entry)
        {
            _log.LogWarning(entry);
        }

        public void Flush()
        {
            _log.Flush();
        }

        public string LogFilePath
        {
            get
            {
                // The provider is invoked on every read, so the path reflects its current value
                // rather than the one at construction.
                return _logFileProvider?.Invoke();
            }
        }
    }
}
