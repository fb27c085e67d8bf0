/*
 * Entry point of the setup executable. Main parses the command line and picks GUI mode unless
 * arguments are invalid, help is requested, or quiet mode is set. It then enforces a single
 * running instance, routes resource lookups to the Resources class, applies the requested UI
 * language and checks the .NET Framework version. After that it either hands control to the WPF
 * App or, in quiet mode, validates and extracts the external archive and runs the installer
 * through Execute. One SetupViewModel carries progress state in both modes. An unhandled-exception
 * handler reports the error, logs it to the event log and exits with code 1.
 */
using System.ComponentModel;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using VideoOS.Installer.CommandLine;
using VideoOS.Installer.Setup.Properties;
using static System.FormattableString;

namespace VideoOS.Installer.Setup
{
    static class Program
    {
        /// <summary>
        /// Set once in Main; stays null when the arguments cannot be parsed, which ExceptionHandler
        /// checks.
        /// </summary>
        private static InstallerOptions _options;
        /// <summary>
        /// Shared progress state: passed to App in GUI mode, and in console mode its progress
        /// objects feed Execute while its PropertyChanged drives console output.
        /// </summary>
        private static SetupViewModel _setupViewModel;
        private static readonly Version _minimumRequiredDotNetFrameworkVersion = new Version(4, 7, 2, 0);

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "We show this error before choosing the culture")]
        [STAThread]
        public static void Main(string[] args)
        {
            bool isGui = false;
            try
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                currentDomain.UnhandledException += new UnhandledExceptionEventHandler(ExceptionHandler);
                // Requests for an assembly whose simple name equals this namespace are answered
                // with the running executable; every other request is left to normal resolution.
                currentDomain.AssemblyResolve += (sender, eventArgs) =>
                {
                    var requestingAssemblyName = new AssemblyName(eventArgs.Name);
                    if (requestingAssemblyName.Name == typeof(Program).Namespace)
                        return Assembly.GetExecutingAssembly();
                    return null;
                };


                _options = CommandLineInterpreter.GetOptions(args);
                // Invalid arguments (null options) count as non-GUI, so the console is attached
                // before "Invalid arguments" is printed below.
                isGui = _options != null && !_options.IsHelp && !_options.IsQuiet;


                // We need to attach to a console before we print anything.
                if (!isGui)
                {
                    // Attach ourselves to the parent console if one exists
                    NativeMethods.AttachConsole();
                    // Make sure we are the only instance of the installer
                    if (AnotherInstanceIsRunning())
                    {
                        // Console mode just reports and exits with code 1.
                        Console.WriteLine(Resources.ErrorAnotherInstanceRunning);
                        Environment.ExitCode = 1;
                        return;
                    }
                }
                else if (AnotherInstanceIsRunning())
                {
                    // GUI mode tries to bring the other instance's window forward and shows a
                    // message box only when that fails.
                    if (!FocusExistingInstance())
                    {
                        MessageBox.Show(Resources.ErrorAnotherInstanceRunning, Resources.ErrorOccured, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    Environment.ExitCode = 1;
                    return;
                }

                // Exit code 100 marks invalid arguments, which sets it apart from the code 1 used
                // for runtime failures.
                if (_options == null)
                {
                    Console.WriteLine("Invalid arguments");
                    new InstallerOptions().GetUsage();
                    Environment.ExitCode = 100;
                    return;
                }
                else if (_options.IsHelp)
                {
                    _options.GetUsage();
                    return;
                }

                // Magic: This tells all data classes to lookup resources from our Resources class and not the default (generator) class.
                // Note: This needs to be done before we set a different language
                ResourceManagerExtensions.AttachToDesignerClass(new SingleAssemblyResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly), typeof(Resources));

                // Let's change our language if the user has requested it.
                SetLanguage(_options.LanguageId);

                // Make sure we have the .Net 4.7.2 runtimes before embarking
                if (!CheckDotNetVersion())
                {
                    Environment.ExitCode = 1;
                    return;
                }

                // Created only after the language is set, so any resource strings it reads use the
                // chosen culture.
                _setupViewModel = new SetupViewModel();
                if (isGui)
                {
                    // In GUI mode, the App.xaml.cs will call the Execute.Installation method
                    var app = new App(_options, args, _setupViewModel);
                    app.InitializeComponent();
                    Environment.ExitCode = app.Run();
                    return;
                }

                // From here on the mode is non-GUI, and help has already returned, so this is
                // quiet mode.
                var execute = new Execute(_options, _setupViewModel.ProgressBar, _setupViewModel.StatusProgress);

                // Setup non-GUI to print progress in console
                if (_options.ShowConsole)
                {
                    // Without ShowConsole, quiet mode prints nothing about progress.
                    _setupViewModel.PropertyChanged += WriteStatusToConsole;
                }

                // In quiet/silent mode we will validate and extract the zip here
                // rather than wait for the child Setup process to do so.
                string validationResult = execute.ValidateAndExtractExternalZipFile();
                if (validationResult != null)
                {
                    Console.WriteLine(Invariant($"{Resources.ErrorOccured}: {validationResult}"));
                    Environment.ExitCode = 1;
                    return;
                }

                // Blocks on the task until the installer process has been started, then
                // Installation supplies the exit code.
                Process process = execute.StartInstaller(args, false).Result;
                Environment.ExitCode = execute.Installation(process);
            }
            finally
            {
                // Runs on the early returns as well, so the console is always detached and the
                // prompt restored in non-GUI mode.
                if (!isGui)
                {
                    // We need to mimic a return key stroke,
                    // because Windows swallows the one the user has entered when starting the program.
                    NativeMethods.KeyPress(NativeMethods.VirtualKey.Return);
                    NativeMethods.FreeConsole();
                }
            }
        }

        private static bool CheckDotNetVersion()
        {
            if (GetDotNetFrameworkVersion() < _minimumRequiredDotNetFrameworkVersion)
            {
                string applicationName = AppDomain.CurrentDomain.FriendlyName;
                // Needs _options to be non-null, which holds because Main returns before this call
                // when options are null.
                if (_options.IsQuiet)
                {
                    Console.WriteLine(string.Format(CultureInfo.CurrentCulture, Resources.ErrorPrereq, applicationName));
                }
                else
                {
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.ErrorPrereq, applicationName), Resources.ErrorOccured, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null id keeps the current culture; an unknown id is ignored.
        /// </summary>
        private static void SetLanguage(string languageId)
        {
            if (languageId != null)
            {
                try
                {
                    var cultureInfo = new CultureInfo(languageId);
                    // Only the UI culture changes, so resource lookup follows the language, while
                    // CurrentCulture formatting stays as the system set it.
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;
                }
                catch (CultureNotFoundException)
                {
                    // Nothing to be done.  Use default culture, which has been configured at the design time.
                }
            }
        }

        static void ExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;
            string message = string.Format(CultureInfo.CurrentCulture, Resources.ErrorUnexpected, exception.ToString());

            // Falls back to the console when options were never parsed, since the mode is then
            // unknown.
            if (_options == null || _options.IsQuiet)
            {
                Console.WriteLine(message);
            }
            else
            {
                MessageBox.Show(message, Resources.ErrorOccured, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Log exception to application log - easies way to debug remote quiet installs
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            // The event source text is the assembly's simple name and its version, joined by a
            // comma.
            string source = Invariant($"{assemblyName.Name}, {assemblyName.Version}");
            EventLog.WriteEntry(source, exception.ToString(), EventLogEntryType.Error);
            // Ends the process right away with code 1 after reporting.
            Environment.Exit(1);
        }

        private static void WriteStatusToConsole(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Carriage return without newline makes each percentage overwrite the previous one
                // on the same console line.
                case nameof(SetupViewModel.ProgressBarProgress):
                    Console.Write(Invariant($"\r{_setupViewModel.ProgressBarProgress} %"));
                    break;
                case nameof(SetupViewModel.StatusProgressState):
                    // Ends the percentage line before the status text is printed.
                    Console.WriteLine(); // for the ProgressBarProgress above
                    Console.WriteLine(_setupViewModel.StatusProgressState);
                    break;
            }
        }

        private static Version GetDotNetFrameworkVersion()
        {
            // Takes the file version of the assembly that defines object, which is the loaded
            // framework's core library.
            if (Version.TryParse(typeof(object).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version, out Version result))
            {
                return result;
            }

            return new Version();
        }

        private static bool AnotherInstanceIsRunning()
        {
            // The count includes this process, so more than one means another copy with the same
            // process name is running.
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1;
        }

        private static bool FocusExistingInstance()
        {
            Process current = Process.GetCurrentProcess();
            // Picks the first same-named process that is not this one; if none is found,
            // BringMainWindowToFront gets null and returns false.
            return BringMainWindowToFront(Process.GetProcessesByName(current.ProcessName).FirstOrDefault(x => x.Id != current.Id));
        }

        private static bool BringMainWindowToFront(Process process)
        {
            if (process != null)
            {
                NativeMethods.Windowplacement placement = new NativeMethods.Windowplacement();

                NativeMethods.GetWindowPlacement(process.MainWindowHandle, ref placement);
                // 2 = SW_SHOWMINIMIZED
                if (placement.showCmd == 2)
                {
                    // A minimized window is restored first so that bringing it to the foreground
                    // actually shows it.
                    NativeMethods.ShowWindow(process.MainWindowHandle, NativeMethods.ShowWindowEnum.Restore);
                }
                // Returns whether SetForegroundWindow succeeded; a false result makes Main show
                // the "another instance" message box.
                return NativeMethods.SetForegroundWindow(process.MainWindowHandle);
            }
            return false;
        }
    }
}
