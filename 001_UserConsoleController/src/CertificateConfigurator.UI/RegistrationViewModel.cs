using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using VideoOS.ServerConfigurator.CertificateRegistration;
using VideoOS.ServerConfigurator.Common;
using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The registration page: the management server address, and the registration of the servers of this PC with it.
    /// </summary>
    public class RegistrationViewModel : PageViewModel
    {
        private readonly IServerCertificateQueryModel _certificateQueryModel;
        private readonly IClientRegistrationQueryModel _registrationQueryModel;
        private readonly ICertificateCmdModel _commandModel;
        private readonly ICommonConfigurationProvider _configurationProvider;
        private readonly ILogger _logger;

        public RegistrationViewModel(IServerCertificateQueryModel certificateQueryModel, IClientRegistrationQueryModel registrationQueryModel,
            ICertificateCmdModel commandModel, ICommonConfigurationProvider configurationProvider, ILogger logger)
        {
            _certificateQueryModel = certificateQueryModel;
            _registrationQueryModel = registrationQueryModel;
            _commandModel = commandModel;
            _configurationProvider = configurationProvider;
            _logger = logger;
            ManagementServerAddress = registrationQueryModel.GetManagementServer(false)?.ToString();
            RegisterCommand = new RelayCommand(Register);
        }

        /// <summary>
        /// Gets or sets the management server address; it can not be changed while the management server is installed on this PC.
        /// </summary>
        public string ManagementServerAddress { get; set; }

        public bool IsManagementServerAddressReadOnly => _registrationQueryModel.UseLocalManagementServer();

        public ICommand RegisterCommand { get; }

        public override Visibility Visibility => _certificateQueryModel.CertificateGroups.Any(g => g.Endpoints.Any()) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Sets the address and registers all endpoints installed on this PC with it; persists the configuration on success.
        /// </summary>
        private async void Register()
        {
            if (!IsManagementServerAddressReadOnly)
            {
                Uri.TryCreate(ManagementServerAddress, UriKind.Absolute, out var address);
                _commandModel.SetPreferredSecureState(address?.Scheme == Uri.UriSchemeHttps);
                _commandModel.SetManagementServer(address);
            }

            Message = await Task.Run(() =>
            {
                var result = _commandModel.RegisterAllEndpointsInstalled(null);
                if (result.ResultType.SuccessOrWarning())
                {
                    _configurationProvider.PersistCertificateConfiguration(_registrationQueryModel);
                }

                return StatusMessageProvider.GetMessage(result, RegisterClientStatus.RegistrationSucceeded, _logger, MessageSource.Registration);
            });
        }
    }
}
