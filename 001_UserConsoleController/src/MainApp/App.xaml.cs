/*
 * Starts the WPF application in one of two modes: an interactive configurator window bound to a
 * view model with a chosen landing tab, or a progress window that stays open while a supplied task
 * runs and then closes. Each constructor sets the thread UI culture from the settings before
 * creating any window. In interactive mode a culture change rebuilds the view model from a stored
 * factory and rebinds the window.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System;
using System.Reflection;
using VideoOS.ServerConfigurator.CertificateConfigurator.UI;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.Utilities.Globalization;
using VideoOS.UI.Common.WPF.Utils.MvvmHelpers;

namespace VideoOS.ServerConfigurator.MainApp
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App 
	{
		#region Members

		private readonly Window _mainWindow;
		private readonly Task _autoRun;
		/// <summary>
		/// Captures the constructor's dependencies so that a fresh view model can be built whenever
		/// the culture changes.
		/// </summary>
		private Func<ServerConfiguratorViewModel> CreateViewModel;

		#endregion

		#region Properties

		/// <summary>
		/// Set when no visible page could be selected; the progress-window constructor never sets
		/// it.
		/// </summary>
		public bool InvalidPage { get; private set; }
		#endregion

		#region Constructors

		/// <summary>
		/// This is used by the generated code main file. Should never get called.
		/// </summary>
		internal App()
		{
		}

		public App(ILogger logger, IApplicationResources applicationResources, ICommonConfigurationProvider configurationProvider,
			ICertificateCmdModel commandModel, IApplicationSettingsQueryModel applicationSettingsQueryModel, IServerCertificateQueryModel certificateQueryModel,
			IClientRegistrationQueryModel registrationQueryModel, int landingPageIndex, int errorMessageCode)
		{
			Thread.CurrentThread.CurrentUICulture = applicationSettingsQueryModel.ApplicationUICulture;
			_mainWindow = new MainWindow();
			var assembly = Assembly.GetExecutingAssembly();
			var cultureProvider = new CultureProvider(assembly);

			CreateViewModel = () =>
				 new ServerConfiguratorViewModel(applicationSettingsQueryModel, certificateQueryModel, registrationQueryModel, commandModel,
				 configurationProvider, logger, applicationResources, cultureProvider);

            var viewModel = CreateViewModel();
			viewModel.SettingsViewModel.CultureChanged += SettingsViewModel_CultureChanged;
			// A negative index picks the first visible sub view model, and a given index that is
			// missing or not visible becomes -1. For example, index 1 with page 1 hidden ends with
			// InvalidPage set and no tab selected.
			if (landingPageIndex < 0)
			{
				landingPageIndex = viewModel.SubViewModels.IndexOf(x => x.Visibility == Visibility.Visible);
			}
			else if (viewModel.SubViewModels.ElementAtOrDefault(landingPageIndex)?.Visibility != Visibility.Visible)
			{
				landingPageIndex = -1;
			}

			if (landingPageIndex >= 0 && landingPageIndex < viewModel.SubViewModels.Count())
			{
				viewModel.SelectedTabIndex = landingPageIndex;
				viewModel.SubViewModels.ElementAt(landingPageIndex).ShowErrorOrWarning(errorMessageCode);
			}
			else
			{
				InvalidPage = true;
			}

			_mainWindow.DataContext = viewModel;
		}

		public App(IApplicationResources applicationResources, IApplicationSettingsQueryModel applicationSettingsQueryModel, Task autoRun, bool register, bool enableEncryption, bool disableEncryption)
		{
			if (applicationSettingsQueryModel == null) throw new ArgumentNullException("applicationSettingsQueryModel");
			Thread.CurrentThread.CurrentUICulture = applicationSettingsQueryModel.ApplicationUICulture;
			_autoRun = autoRun;
			_mainWindow = new ProgressWindow
			{
				DataContext = new ProgressViewModel(applicationResources, register, enableEncryption, disableEncryption),
			};
		}
		#endregion

		private void SettingsViewModel_CultureChanged(object sender, EventArgs e)
		{
			var settingsVm = sender as SettingsViewModel;
			if (settingsVm != null)
			{
				Thread.CurrentThread.CurrentUICulture = settingsVm.SelectedCulture;
				var vm = CreateViewModel();
				// The subscription moves from the old settings view model to the new one, so only
				// the live view model raises this handler.
				settingsVm.CultureChanged -= SettingsViewModel_CultureChanged;
				vm.SettingsViewModel.CultureChanged += SettingsViewModel_CultureChanged;
				vm.SelectedTabIndex = 2;
				_mainWindow.Content = new ServerConfiguratorControl();
				_mainWindow.DataContext = vm;
			}

		}

		/// <summary>
		/// The window is closed only after the auto-run task finishes; if that task faults, await
		/// rethrows and the close calls are skipped.
		/// </summary>
		private async void Application_Startup(object sender, StartupEventArgs e)
		{
			_mainWindow.Show();

			if (_autoRun != null)
			{
				await _autoRun;
				WindowProperties.SetCancelClosing(_mainWindow, false);
				_mainWindow.Close();
			}
		}
	}
}
