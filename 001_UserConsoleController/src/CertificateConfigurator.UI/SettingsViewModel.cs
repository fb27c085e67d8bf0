using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.Utilities.Globalization;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The language page: the culture that the application is shown in.
    /// </summary>
    public class SettingsViewModel
    {
        private readonly IApplicationSettingsQueryModel _applicationSettingsQueryModel;
        private readonly ICommonConfigurationProvider _configurationProvider;
        private CultureInfo _selectedCulture;

        public SettingsViewModel(IApplicationSettingsQueryModel applicationSettingsQueryModel, ICommonConfigurationProvider configurationProvider, CultureProvider cultureProvider)
        {
            _applicationSettingsQueryModel = applicationSettingsQueryModel;
            _configurationProvider = configurationProvider;
            Cultures = cultureProvider.Cultures.ToList();
            _selectedCulture = applicationSettingsQueryModel.ApplicationUICulture;
        }

        /// <summary>
        /// Raised when another culture is selected.
        /// </summary>
        public event EventHandler CultureChanged;

        public IList<CultureInfo> Cultures { get; }

        /// <summary>
        /// Gets or sets the culture; setting it stores it as the application's culture and persists it.
        /// </summary>
        public CultureInfo SelectedCulture
        {
            get { return _selectedCulture; }
            set
            {
                _selectedCulture = value;
                _applicationSettingsQueryModel.ApplicationUICulture = value;
                _configurationProvider.PersistCertificateConfiguration(_applicationSettingsQueryModel);
                CultureChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
