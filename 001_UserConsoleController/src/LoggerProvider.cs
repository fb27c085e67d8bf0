/*
 * Sets up the application logger and redirects file-logging paths so log and archive files go
 * under the common application data folder, in a subfolder built from the company name and install
 * folder in the injected resources. The constructor hooks the log-parameter event, gets the
 * logger, and logs a start message with a short version string taken from the assembly's version
 * attributes. The main log file path chosen by the handler is kept and exposed to later callers
 * through a delegate.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using VideoOS.Diagnostics.Logging;
using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator
{
    public class LoggerProvider
    {
        private readonly IApplicationResources _applicationResources;

        /// <summary>
        /// Gets the configured logger
        /// </summary>
        public ILog Logger { get; }

        private string _logfile = String.Empty;
        public LoggerProvider(IApplicationResources applicationResources)
        {
            _applicationResources = applicationResources;
            // The handler is attached before GetLogger is called, so a parameter event raised
            // while the logger is created still reaches it.
            LogManager.ModifyLogParameter += LogManager_ModifyLogParameter;
            Logger = LogManager.GetLogger("ServerConfiguratorApplication");
            Logger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Application started. Version: {0}", GetVersionDisplayString(Assembly.GetExecutingAssembly())));
        }

        /// <summary>
        /// Only File log parameters with key Filename or Archive are changed; all others pass
        /// through untouched. A rooted value such as "\logs\app.log" loses its leading backslashes
        /// so Path.Combine puts it under the data folder, while a drive-qualified path keeps its
        /// drive and Path.Combine returns it as is.
        /// </summary>
        private void LogManager_ModifyLogParameter(object sender, LogManager.LogInitializeParameterEventArgs e)
        {
            if (e.LogType == "File")
            {
                if (e.Key == "Filename" || e.Key == "Archive")
                {
                    var fileName = (string)e.Value2;
                    fileName = fileName.Replace("~", "").Replace("/", "\\");
                    if (Path.IsPathRooted(fileName))
                    {
                        fileName = fileName.TrimStart('\\');
                    }
                    if (e.Key == "Filename")
                    {
                        // Only the main log path is remembered; archive paths are not stored.
                        _logfile = Path.Combine(CommonApplicationDataFolder, fileName);
                        e.Value = _logfile;
                    }
                    else
                    {
                        e.Value = Path.Combine(CommonApplicationDataFolder, fileName);
                    }
                }
            }
        }

        public Func<string> LogFileProvider
        {
            // The delegate reads _logfile when it is invoked, not when the property is read, so it
            // returns the path set later by the handler, or an empty string before then.
            get { return () => _logfile; }
        }

        private string CommonApplicationDataFolder
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                folder = Path.Combine(folder, _applicationResources.CompanyName);
                folder = Path.Combine(folder, _applicationResources.ServerConfiguratorInstallFolder);
                return folder;
            }
        }

        private static string GetVersionDisplayString(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            string ver;
            if (!TryGetVersionStringFromAttributes(assembly, out ver))
            {
                ver = "0.0.0.0";
            }

            // For example, "12.3.a45.2" gives Major 12, Minor 3, Build 45 and Revision 2, and the
            // letters after the second dot are matched but dropped. The pattern is not anchored,
            // so it can match inside a longer string, and a string with no match is returned
            // unchanged.
            var versionPattern = "(?<Major>\\d*)\\.(?<Minor>\\d*)\\.(?<Server>[a-z]*)(?<Build>\\d*)\\.(?<Revision>\\d*)";
            var versionRegex = new Regex(versionPattern, RegexOptions.IgnoreCase);
            var result = versionRegex.Match(ver);
            if (!result.Success) return ver;
            var version = new Version(Convert.ToInt32(result.Groups["Major"].Value, CultureInfo.InvariantCulture), Convert.ToInt32(result.Groups["Minor"].Value, CultureInfo.InvariantCulture),
                Convert.ToInt32(result.Groups["Build"].Value, CultureInfo.InvariantCulture), Convert.ToInt32(result.Groups["Revision"].Value, CultureInfo.InvariantCulture));
            return CreateVersionDisplayValue(version);

        }

        /// <summary>
        /// The informational version is tried first, then the file version; an empty value counts
        /// as absent.
        /// </summary>
        private static bool TryGetVersionStringFromAttributes(Assembly assembly, out string value)
        {
            value = null;

            var infoVerAttr = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (infoVerAttr != null && !string.IsNullOrEmpty(infoVerAttr.InformationalVersion))
            {
                value = infoVerAttr.InformationalVersion;
                return true;
            }

            var fileVerAttr = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            if (fileVerAttr != null && !string.IsNullOrEmpty(fileVerAttr.Version))
            {
                value = fileVerAttr.Version;
                return true;
            }

            return false;
        }

        private static string CreateVersionDisplayValue(Version ver)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", ver.Major
                , ver.Minor, GetRevisionLetter(ver.Revision));
        }

        /// <summary>
        /// Revisions 1 to 25 map to lowercase letters through the character code, so revision 2
        /// becomes 'b' and version 12.3 shows as "12.3b"; values outside 0 to 25 show as " (Rev
        /// n)".
        /// </summary>
        private static string GetRevisionLetter(int revision)
        {
            return revision >= 0 && revision <= 25 
                ? Convert.ToChar(revision + 96).ToString() 
                : string.Format(CultureInfo.InvariantCulture, " (Rev {0})", revision);
        }

    }
}
