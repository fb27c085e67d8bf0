/*
 * Application entry point: it stops a second running copy, builds the shared logger, configuration
 * provider and data model, applies the command-line values to that model, and then hands control
 * either to the WPF application or to CommandLineRunner. The exit code is either a ReturnCode
 * value or the runner's numeric result. Two static fields are shared with the unhandled-exception
 * handler: the logger, which is set only after the instance checks pass, and a flag provider that
 * tells the handler whether to write to the console or show a message box. The data model is
 * disposed once the chosen mode has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using VideoOS.Common.EnvironmentServices;
using VideoOS.ServerConfigurator.CertificateConfigurator;
using VideoOS.ServerConfigurator.CertificateUtilities;
using VideoOS.ServerConfigurator.Common;
using VideoOS.ServerConfigurator.ConfigurationProvider;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.ServerConfigurator.MainApp.Properties;

namespace VideoOS.ServerConfigurator.MainApp
{
    public static class MainAppStartup
    {
        private static ILogger _logger;
        private static Func<bool> _runWithConsole;

        [STAThread]
        public static int Main(string[] args)
        {
            // Fixing the UI culture makes resource lookups such as the Resources message texts use
            // en-US regardless of the operating system setting.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            ArgumentsInterpreter argumentInterpreter = new ArgumentsInterpreter(args);
            // Until this line runs the provider is null, and the exception handler then defaults
            // to console output.
            _runWithConsole = () => argumentInterpreter.RunWithConsole;
            // This combination shows the registration-failed box and still exits with 0, not with
            // -4.
            if (argumentInterpreter.ErrorMessageCode == (int)ReturnCode.AnotherInstanceRunning &&
                argumentInterpreter.ShowPageIndex == 1)
            {
                IApplicationResources applicationResources = new ApplicationResources();
                MessageBox.Show(Resources.RegistrationFailedServerConfiguratorAlreadyRunning,
                    applicationResources.ServerConfiguratorApplicationName, MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                return (int)ReturnCode.Success;
            }

            // Check for already running instance
            if (AnotherInstanceIsRunning())
            {
                // In command line regime, attempt to focus the already running instance
                // In any case, don't allow multiple instances to run and exit application
                if (argumentInterpreter.RunWithConsole || FocusExistingInstance())
                {
                    // Reached in console mode, or in windowed mode once the other window was
                    // brought forward; without retry the process exits with -4. With retry, or
                    // when focusing failed, execution falls through to the message boxes below, in
                    // console mode too.
                    if (!argumentInterpreter.AllowRetry)
                    {
                        return (int)ReturnCode.AnotherInstanceRunning;
                    }
                }

                IApplicationResources applicationResources = new ApplicationResources();
                if (argumentInterpreter.AllowRetry)
                {
                    MessageBoxResult result;
                    var oldInstanceRunning = true;
                    // OK rechecks and repeats only while the other copy still runs; Cancel ends
                    // the loop at once. For example, Cancel on the first prompt leaves
                    // oldInstanceRunning true, so the process returns -4, while OK after the other
                    // copy has closed continues startup.
                    do
                    {
                        result = MessageBox.Show(Resources.CloseServerConfiguratorRetry,
                            applicationResources.ServerConfiguratorApplicationName, MessageBoxButton.OKCancel,
                            MessageBoxImage.Exclamation);
                        if (result == MessageBoxResult.OK)
                        {
                            oldInstanceRunning = AnotherInstanceIsRunning();
                        }
                    } while (result == MessageBoxResult.OK && oldInstanceRunning);

                    if (oldInstanceRunning)
                    {
                        return (int)ReturnCode.AnotherInstanceRunning;
                    }
                }
                else
                {
                    MessageBox.Show(Resources.ServerConfiguratorAlreadyRunning,
                        applicationResources.ServerConfiguratorApplicationName, MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    return (int)ReturnCode.AnotherInstanceRunning;
                }
            }

            // create common components
            var commonApplicationResources = new ApplicationResources();

            var loggerProvider = new LoggerProvider(commonApplicationResources);
            // Assigned to the static field so the unhandled-exception handler can log from here
            // on.
            _logger = new LoggerWrapper(loggerProvider.Logger, loggerProvider.LogFileProvider);

            _logger.LogInfo("Server configurator started");
            _logger.LogInfo(FormattableString.Invariant($"Arguments: {string.Join(" ", args)}"));

            var configurationProvider = new CommonConfigurationProvider(_logger, new FileService(), new DirectoryService(), commonApplicationResources);

            // The using block spans both modes, so the data model stays alive until the window
            // closes or the console runner's task has completed.
            using (var dataModel = new ServerConfiguratorDataModel(_logger, new CertificateProvider(), new DnsService()))
            {
                try
                {
                    LoadAndInitializeConfiguration(configurationProvider, dataModel, argumentInterpreter);
                }
                catch (InvalidOperationException)
                {
                    // Load or apply failures of these two kinds are turned into a value error,
                    // which makes CommandLineRunner.Run return -3 in console mode.
                    argumentInterpreter.InvalidOptionValue = true;
                }
                catch (KeyNotFoundException)
                {
                    argumentInterpreter.InvalidOptionValue = true;
                }

                if (!argumentInterpreter.RunWithConsole)
                {
                    var operationResult = RunWindowed(argumentInterpreter, commonApplicationResources,
                        configurationProvider, dataModel);

                    // App reports an invalid page before any window is shown; the message goes to
                    // the parent console and the exit code is -2.
                    if(operationResult == ReturnCode.InvalidArguments)
                    {
                        NativeMethods.AttachConsole();
                        Console.WriteLine(FormattableString.Invariant($"Invalid value specified for one or more arguments."));
                    }

                    return (int) operationResult;
                }
                else
                {
                    return RunConsole(argumentInterpreter, commonApplicationResources, configurationProvider, dataModel);
                }
            }
        }

        /// <summary>
        /// Loads certificate configuration from configuration files and changes state of <see cref="ServerConfiguratorDataModel"/> according to encountered supplied arguments
        /// </summary>
        private static void LoadAndInitializeConfiguration(CommonConfigurationProvider configurationProvider, ServerConfiguratorDataModel dataModel, IArgumentsInterpreter args)
        {
            // With bad arguments, the configuration is neither loaded nor changed.
            if (args.InvalidOptions || args.InvalidOptionValue)
            {
                return;
            }

            configurationProvider.LoadCertificateConfiguration(dataModel);

            // if there's management server address defined in input parameters, set it as master address of data model
            if (args.ManagementServerAddress != null)
            {
                var managementServerAddress = args.ManagementServerAddress;
                var preferHttps = managementServerAddress.Scheme == Uri.UriSchemeHttps;

                // localhost is replaced by the data model's host name, keeping scheme and port, so
                // it can be compared with the stored address; Uri's equality operator compares
                // values, and the master address is replaced only when they differ.
                if (managementServerAddress.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    managementServerAddress = new UriBuilder(managementServerAddress.Scheme, dataModel.HostName,
                        managementServerAddress.Port).Uri;
                }

                var masterManagementServerAddress = dataModel.GetManagementServer(preferHttps);

                if (managementServerAddress != masterManagementServerAddress)
                {
                    dataModel.SetManagementServer(managementServerAddress);
                }
            }

            // if there's encryption option but a certificate group option is missing, apply the chosen encryption option on all certificate groups
            if (args.EnableEncrypt || args.DisableEncrypt)
            {
                // A given group limits the change to that group alone; an empty id applies it to
                // every group in the data model.
                var certificateGroups = args.CertificateGroup != Guid.Empty ?
                    new[] { args.CertificateGroup } :
                    dataModel.CertificateGroups.Select(g => g.Id);

                foreach (var groupId in certificateGroups)
                {
                    // An empty thumbprint is passed as null. Encryption is set to EnableEncrypt,
                    // so DisableEncrypt alone sets it false for each selected group.
                    dataModel.SetCertificate(string.IsNullOrEmpty(args.CertificateThumbprint)
                        ? null
                        : args.CertificateThumbprint, groupId);
                    dataModel.SetUseEncryption(args.EnableEncrypt, groupId);
                }
            }

            // The override is set only when the switch is given and the model uses a local
            // management server; otherwise the switch has no effect.
            if (args.OverrideLocalManagementServer && dataModel.UseLocalManagementServer())
            {
                dataModel.SetOverrideLocalManagementServer(true);
            }
        }

        /// <summary>
        /// Checks if another instance of the application is running
        /// </summary>
        /// <returns>true if another instance is running, false otherwise</returns>
        private static bool AnotherInstanceIsRunning()
        {
            Process curr = Process.GetCurrentProcess();
            var processes = Process.GetProcessesByName(curr.ProcessName);
            // The count includes this process, so more than one process with the same name means
            // another copy is running.
            return processes.Length > 1;
        }

        /// <summary>
        /// Find an already running instance and brings it to the front
        /// </summary>
        /// <returns>true if running instance was found, false otherwise</returns>
        private static bool FocusExistingInstance()
        {
            Process curr = Process.GetCurrentProcess();
            var processes = Process.GetProcessesByName(curr.ProcessName);
            // Picks the first process with the same name but a different id; when none exists,
            // null makes BringMainWindowToFront return false.
            var runningInstance = processes.FirstOrDefault(x => x.Id != curr.Id);

            if (BringMainWindowToFront(runningInstance))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Brings the process main window to front
        /// </summary>
        /// <param name="process">Process to be brought to front</param>
        /// <returns>true if the process was not null, false otherwise</returns>
        private static bool BringMainWindowToFront(Process process)
        {
            // The result is false for a null process; otherwise it is whatever SetForegroundWindow
            // returns.
            if (process != null)
            {
                var placement = new NativeMethods.Windowplacement();

                NativeMethods.GetWindowPlacement(process.MainWindowHandle, ref placement);

                // If window is minimized, restore it
                if (placement.showCmd == 2)
                {
                    NativeMethods.ShowWindow(process.MainWindowHandle, NativeMethods.ShowWindowEnum.Restore);
                }

                // Bring the open instance to the front
                return NativeMethods.SetForegroundWindow(process.MainWindowHandle);
            }

            return false;
        }

        private static ReturnCode RunWindowed(IArgumentsInterpreter argumentInterpreter, ApplicationResources applicationResources,
            ICommonConfigurationProvider configurationProvider, ServerConfiguratorDataModel dataModel)
        {
            // The data model is passed once for each model interface App takes.
            App app = new App(_logger, applicationResources, configurationProvider, dataModel, dataModel, dataModel, dataModel, argumentInterpreter.ShowPageIndex, argumentInterpreter.ErrorMessageCode);
            if (app.InvalidPage)
            {
                return ReturnCode.InvalidArguments;
            }

            app.InitializeComponent();
            // Blocks until the application shuts down, after which Success is returned
            // unconditionally.
            app.Run();

            return ReturnCode.Success;
        }

        private static int RunConsole(IArgumentsInterpreter argumentInterpreter, ApplicationResources applicationResources, CommonConfigurationProvider configurationProvider, ServerConfiguratorDataModel dataModel)
        {
            NativeMethods.AttachConsole();
            Console.WriteLine();
            var commandLineRunner = new CommandLineRunner(argumentInterpreter, _logger, configurationProvider, dataModel, dataModel, dataModel);
            // The runner works on a thread-pool thread so that this STA thread can host the
            // optional WPF wait dialog for runTask.
            var runTask = System.Threading.Tasks.Task.Run(() => commandLineRunner.Run());
            if (argumentInterpreter.ShowWaitDialog)
            {
                App app = new App(applicationResources, dataModel, runTask, argumentInterpreter.Register, argumentInterpreter.EnableEncrypt, argumentInterpreter.DisableEncrypt);
                app.InitializeComponent();
                app.Run();
            }

            // Blocks until the runner finishes; an exception thrown inside it surfaces here
            // wrapped in an AggregateException.
            var result = runTask.Result;
            _logger.LogInfo(FormattableString.Invariant($"Exit code: {result}"));
            NativeMethods.FreeConsole();
            return result;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (Exception)e.ExceptionObject;
            if (_logger != null)
            {
                // When an inner exception exists, only the inner exception is logged, not the
                // outer one.
                if (exception.InnerException != null)
                {
                    _logger.LogError(FormattableString.Invariant($"Server configurator failed, unhandled exception was thrown with inner exception. {Environment.NewLine} {exception.InnerException}"));
                }
                else
                {
                    _logger.LogError(FormattableString.Invariant($"Server configurator failed, unhandled exception was thrown.{Environment.NewLine} {exception}"));
                }
            }

            // Console output is used when the mode is unknown or is console; a message box is
            // shown only in windowed mode.
            if (_runWithConsole?.Invoke() ?? true)
            {
                Console.WriteLine(e.ExceptionObject.ToString());
                return;
            }

            MessageBox.Show(e.ExceptionObject.ToString());
        }
    }
}
