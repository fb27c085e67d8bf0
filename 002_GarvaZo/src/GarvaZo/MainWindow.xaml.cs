/*
 * Hosts the bootstrapper's progress window and runs the whole sequence for App: extraction on a
 * worker thread, launching the installer, then waiting for its exit code, which App sets as the
 * application's exit code. The window's system menu is removed once it loads.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using VideoOS.Installer.CommandLine;
using VideoOS.Installer.Setup.Properties;

namespace VideoOS.Installer.Setup
{
    public partial class MainWindow
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        #region Constructors

        public MainWindow(string componentName)
        {
            System.Uri resourceLocater = new System.Uri("/" + componentName + ";component/mainwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
            Loaded += MainWindow_Loaded;
        }

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }
        #endregion Constructors

        #region Event Methods

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Clearing the WS_SYSMENU style bit removes the title-bar system menu and close
            // button. It runs on Loaded because the window handle exists by then.
            NativeMethods.SetWindowLong(hwnd, GWL_STYLE, NativeMethods.GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
        #endregion Event Methods

        #region Internal Methods

        public async Task<int> StartProcess(SetupViewModel setupViewModel, InstallerOptions options, string[] args)
        {
            Execute execute = new Execute(options, setupViewModel.ProgressBar, setupViewModel.StatusProgress);

            string error = await Task.Run(() => execute.ValidateAndExtractExternalZipFile());

            if (error != null)
            {
                // A failed extraction shows the error and returns 1 without starting the
                // installer.
                MessageBox.Show(error, Properties.Resources.ErrorOccured, MessageBoxButton.OK, MessageBoxImage.Hand);
                return 1;
            }

            Process msiProcess = await execute.StartInstaller(args, true);

            // The window is hidden, not closed, once the installer's window is up; App closes it
            // after this method returns.
            Hide();

            return await Task.Run(() => execute.Installation(msiProcess));
        }

        #endregion //Internal Methods
    }
}
