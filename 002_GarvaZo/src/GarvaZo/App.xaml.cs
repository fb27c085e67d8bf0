using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;

namespace VideoOS.Installer.Setup
{
    public class App : Application
    {
        private readonly CommandLine.InstallerOptions _options;
        private readonly string[] _args;
        private MainWindow _mainWindow;
        private SetupViewModel _viewModel;
        private int _exitCode;

        internal App()
        {
        }

        public App(CommandLine.InstallerOptions options, string[] args, SetupViewModel setupViewModel)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _viewModel = setupViewModel ?? throw new ArgumentNullException(nameof(setupViewModel));
            _args = args;
        }

        public async void ApplicationStartup(object sender, StartupEventArgs e)
        {
            string name = Assembly.GetExecutingAssembly().GetName().Name;
            _mainWindow = new MainWindow(name) { DataContext = _viewModel };
            _mainWindow.Show();

            _exitCode = await _mainWindow.StartProcess(_viewModel, _options, _args);

            _mainWindow.Close();
        }

        protected override void OnExit([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "e checked as part of startup")] ExitEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            e.ApplicationExitCode = _exitCode;
            base.OnExit(e);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.ApplicationStartup);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
