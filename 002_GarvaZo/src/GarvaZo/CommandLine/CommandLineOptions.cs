/*
 * Declares every switch the installer accepts as a public field tagged with an option attribute,
 * so that CommandLineParser can fill an instance by reflection and GetUsage can print help from
 * the same attributes. The parser matches a switch by its short or long name regardless of case.
 * Only fields of type bool, string, int or IList<string> are allowed, and any other type makes
 * parsing or listing throw. Fields whose HelpText is null are still parsed but are left out of the
 * usage text. Fields not given on the command line keep their defaults of null, false or 0.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace VideoOS.Installer.CommandLine
{
    /// <summary>
    /// CommandLineParser.ParseArguments sets these fields directly. Each switch may appear only
    /// once per call, and a repeat makes the whole parse return false.
    /// </summary>
    public class InstallerOptions
    {
        /// <summary>
        /// A bare --arguments without '=' sets this to an empty string rather than leaving it null,
        /// as it does for every string field here.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "arguments", "filename", HelpText = "- Sets the argument file in quiet mode")]
        public string ArgumentFile;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "language", "lang", HelpText = "- Sets the language for the installer and product. e.g. \"en-US\" ")]
        public string LanguageId;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "partner_id", "id", HelpText = "- Sets the partner ID. Used mostly for the Download Manager")]
        public string PartnerId;

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "IdmId", Scope = "member")]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "idm_id", "id", HelpText = "- Sets the ID for the Internet Download Manager")]
        public string IDMId;

        /// <summary>
        /// Bool switches are set only by the bare form, such as --quiet. Writing --quiet=true makes
        /// the parse fail, because a bool with a value falls through to the rejecting branch of the
        /// parser.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "quiet", null, HelpText = "- Installs the software in quiet mode")]
        public bool IsQuiet;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "help", null, HelpText = "- Shows this message")]
        public bool IsHelp;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "debugmode", null, HelpText = "- Runs installer in debugmode without installing anything, just UI")]
        public bool IsDebugMode;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "IsMsiLog", Scope = "member")]
        [Option(null, "msilog", null, HelpText = "- Enables extended msi logging")]
        public bool IsMSILog;

        /// <summary>
        /// Everything after the first '=' becomes the value, so --logpath=C:\logs\a=b.log stores
        /// C:\logs\a=b.log, and a value with spaces works if it arrives as one argument.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "logpath", "filepath", HelpText = "- Sets the path to the log file")]
        public string LogFile;

        /// <summary>
        /// The value must parse as an int, so --acceptstatistics alone or --acceptstatistics=yes
        /// fails the whole parse. The parser accepts any integer, not just the 0 and 1 named in the
        /// help text.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Acceptstatistics", Scope = "member")]
        [Option(null, "acceptstatistics", "0/1", HelpText = "- Enables the Customer Experience Improvement Program")]
        public int Acceptstatistics;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "generateargsfile", "path", HelpText = "- Generates a file with the default arguments in the folder")]
        public string ArgumentsPath;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "showconsole", null, HelpText = "- Enables console output in quiet mode.")]
        public bool ShowConsole;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "license", "licensefile", HelpText = "- Sets the path to the license file")]
        public string LicensePath;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "licensetype", "type", HelpText = "- Sets the license type")]
        public string LicenseType;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "ss_registration", null, HelpText = "- Registers this installer on the download page")]
        public bool SS_Registration;

        /// <summary>
        /// This and several later switches have a null HelpText, so GetUsage skips them, although
        /// they parse normally.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "modify", null, HelpText = null)]
        public bool IsModify;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "uninstall", null, HelpText = null)]
        public bool IsUninstall;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "mode", "name", HelpText = null)]
        public string Mode;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "continue", null, HelpText = null)]
        public bool DoContinue;

        /// <summary>
        /// Execute tells three cases apart. Null means a normal run. An empty string from a bare
        /// --extract means extract-only into the default folder. A non-empty path means
        /// extract-only into that folder.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "extract", "path", HelpText = "- Extracts the installer files in the specified path or to the default directory if no path is specified")]
        public string ExtractPath;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "hardwaremanufacturermode", null, HelpText = "- Runs the installer in hardware manufacturer mode for preparing Windows images")]
        public bool HardwareManufacturerMode;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "manufacturerinfopath", "path", HelpText = "- Sets the path to the hardware manufacturer information XML file")]
        public string ManufacturerInfoPath;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "finalizemode", null, HelpText = "- Runs the installer in finalize mode by end users")]
        public bool FinalizeMode;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "extractMSIs", "path", HelpText= null)]
        public string ExtractMSIPath;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "showlangpage", null, HelpText = null)]
        public bool ShowLangPage;

        /// <summary>
        /// When this stays null and SS_Registration is set, Execute.StartInstaller adds an --exeDir
        /// argument holding this program's directory to the launched installer's command line.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "exeDir", null, HelpText = null)]
        public string ExecutableLocation;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "donotpreparefinalize", null, HelpText = "- In quiet mode, do not initiate finalize mode when hardware manufacture mode ends")]
        public bool DoNotPrepareFinalize;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "donotremoveinstalllog", null, HelpText = "- In quiet mode, do not delete installation log files when hardware manufacture mode ends")]
        public bool DoNotRemoveInstallLog;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Ms")]
        [Option(null, "skipMsFailoverInstall", null, HelpText = "- Skips the installation of MS Failover")]
        public bool SkipMsFailoverInstall;

        /// <summary>
        /// Matching ignores case, so --managementserveruri=value also sets this field.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "MANAGEMENTSERVERURI", null, HelpText = null)]
        public string ManagementServerUri;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [OptionList(null, "parameters", null, ':', HelpText = "- Sets list of parameters for silent mode separated by ':'. Use \'[\' and \']\' to enclose values that contains \':\'. To ex. [http://localhost]")]
        public System.Collections.Generic.IList<string> Parameters;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "rebootOnPackageId", "packageId", HelpText = null)]
        public string RebootOnPackageId;

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "password", "value", HelpText = "- Sets the system configuration password")]
        public string SystemPassword;

        // This is needed as we pass in the preferred language to the installer via the argument list.
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Scope = "member")]
        [Option(null, "en-US", null, HelpText = null)]
        public bool ignored;

        /// <summary>
        /// Prints usage to the console from the same attribute list the parser uses, so a field
        /// added above appears here unless its HelpText is null. The program name shown is the file
        /// name of the entry assembly.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", Scope = "member", Target = "VideoOS.Installer.Setup.Options.#GetUsage()")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object)", Scope = "member", Target = "VideoOS.Installer.Setup.Options.#GetUsage()")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)", Scope = "member", Target = "VideoOS.Installer.Setup.Options.#GetUsage()")]
        public void GetUsage()
        {
            // GetOptionList validates field types first, so an unsupported field type throws
            // NotSupportedException here before anything is printed.
            var parser = new CommandLineParser();
            var options = parser.GetOptionList(this);

            System.Console.WriteLine();
            System.Console.WriteLine("Usage: " + Path.GetFileName(Assembly.GetEntryAssembly().Location) + " [options]");
            System.Console.WriteLine();
            System.Console.WriteLine("Options:");
            foreach (OptionAttribute option in options)
            {
                if (option.HelpText == null)
                    continue;

                // Options with a sample value print as --name=<sample> and others as --name, for
                // example --logpath=<filepath> versus --quiet.
                var name = (option.ShortExample != null) ? "--" + option.LongName + "=<" + option.ShortExample + ">" : "--" + option.LongName;
                // The name is left-aligned in a 30-character column, so help texts line up unless
                // a name is longer than 30 characters, which pushes its text to the right.
                System.Console.WriteLine(string.Format("  {0,-30} {1}", name, option.HelpText));
            }
        }
    }
}
