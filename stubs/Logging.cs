// A small working replacement for the maker's VideoOS.Diagnostics.Logging library, which no package registry serves:
// only what the Server Configurator calls. Each logger writes its entries to one file.
using System;
using System.IO;
using static System.FormattableString;

namespace VideoOS.Diagnostics.Logging
{
    /// <summary>
    /// A log that entries are written to.
    /// </summary>
    public interface ILog
    {
        void LogDebug(string entry);

        void LogError(string entry);

        void LogInfo(string entry);

        void LogWarning(string entry);

        void Flush();
    }

    /// <summary>
    /// Hands out the loggers; <see cref="ModifyLogParameter"/> lets the application change where they write.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Raised for each configured parameter of a log before it is used.
        /// </summary>
        public static event EventHandler<LogInitializeParameterEventArgs> ModifyLogParameter;

        /// <summary>
        /// Gets a logger that writes to the file "{name}.log", unless a handler of <see cref="ModifyLogParameter"/> places it elsewhere.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            var fileName = new LogInitializeParameterEventArgs("File", "Filename", Invariant($"{name}.log"));
            ModifyLogParameter?.Invoke(null, fileName);
            return new FileLog(Path.GetFullPath((string)fileName.Value));
        }

        /// <summary>
        /// A parameter of a log: <see cref="Value2"/> is the configured value, <see cref="Value"/> the value to use.
        /// </summary>
        public class LogInitializeParameterEventArgs : EventArgs
        {
            public LogInitializeParameterEventArgs(string logType, string key, object value)
            {
                LogType = logType;
                Key = key;
                Value2 = value;
                Value = value;
            }

            public string LogType { get; }

            public string Key { get; }

            public object Value2 { get; }

            public object Value { get; set; }
        }

        private class FileLog : ILog
        {
            private readonly string _fileName;

            public FileLog(string fileName)
            {
                _fileName = fileName;
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            public void LogDebug(string entry) => Write("DEBUG", entry);

            public void LogError(string entry) => Write("ERROR", entry);

            public void LogInfo(string entry) => Write("INFO", entry);

            public void LogWarning(string entry) => Write("WARNING", entry);

            /// <summary>
            /// Nothing is held back: each entry is written to the file at once.
            /// </summary>
            public void Flush()
            {
            }

            private void Write(string level, string entry)
            {
                lock (this)
                {
                    File.AppendAllText(_fileName, Invariant($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {entry}{Environment.NewLine}"));
                }
            }
        }
    }
}
