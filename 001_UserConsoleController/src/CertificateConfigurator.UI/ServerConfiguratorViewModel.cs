/*
 * Builds the main window's view models from shared models. The encryption and registration pages
 * share one command model and configuration provider, and the language page gets the culture list.
 * The selected tab index lives here and raises PropertyChanged, so a bound view follows changes
 * made in code.
 */
using System.Collections.Generic;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.Utilities.Globalization;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The main window: its pages, in the order of the /showpage indexes, then the language page.
    /// </summary>
    public class ServerConfiguratorViewModel : ViewModelBase
    {
        private int _selectedTabIndex;

        public ServerConfiguratorViewModel(IApplicationSettingsQueryModel applicationSettingsQueryModel, IServerCertificateQueryModel certificateQueryModel,
            IClientRegistrationQueryModel registrationQueryModel, ICertificateCmdModel commandModel, ICommonConfigurationProvider configurationProvider,
            ILogger logger, IApplicationResources applicationResources, CultureProvider cultureProvider)
        {
            ApplicationName = applicationResources.ServerConfiguratorApplicationName;
            // List order is the page index, so inserting a page shifts the indexes of the pages
            // after it.
            SubViewModels = new List<PageViewModel>
            {
                new EncryptionViewModel(certificateQueryModel, commandModel, configurationProvider, logger, applicationResources),
                new RegistrationViewModel(certificateQueryModel, registrationQueryModel, commandModel, configurationProvider, logger),
            };
            // Kept outside SubViewModels because it is not a PageViewModel and has no Visibility
            // or Message.
            SettingsViewModel = new SettingsViewModel(applicationSettingsQueryModel, configurationProvider, cultureProvider);
        }

        public string ApplicationName { get; }

        /// <summary>
        /// Gets the pages: 0 Encryption, 1 Registering servers.
        /// </summary>
        public IList<PageViewModel> SubViewModels { get; }

        /// <summary>
        /// Gets the language page, the tab after <see cref="SubViewModels"/>.
        /// </summary>
        public SettingsViewModel SettingsViewModel { get; }

        /// <summary>
        /// Any int is stored and announced; it is not compared with the number of tabs.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }
    }
}
