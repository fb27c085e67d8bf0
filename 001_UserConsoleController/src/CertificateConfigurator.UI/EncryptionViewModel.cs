/*
 * Builds one editable row per certificate group and resolves each title through a presenter
 * plug-in loaded by type name. Every row shares one list of certificates, read once from the
 * machine's personal store. Apply writes each row's thumbprint and encryption flag into the
 * command model and registers that group's endpoints, stopping at the first failure. The file is
 * rewritten only when the last result is not an error, and that result's message becomes the page
 * message.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using VideoOS.ServerConfigurator.CertificateRegistration;
using VideoOS.ServerConfigurator.CertificateUtilities;
using VideoOS.ServerConfigurator.Common;
using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The encryption page: the certificate and the encryption of each certificate group.
    /// </summary>
    public class EncryptionViewModel : PageViewModel
    {
        private readonly IServerCertificateQueryModel _certificateQueryModel;
        private readonly ICertificateCmdModel _commandModel;
        private readonly ICommonConfigurationProvider _configurationProvider;
        private readonly ILogger _logger;

        public EncryptionViewModel(IServerCertificateQueryModel certificateQueryModel, ICertificateCmdModel commandModel,
            ICommonConfigurationProvider configurationProvider, ILogger logger, IApplicationResources applicationResources)
        {
            _certificateQueryModel = certificateQueryModel;
            _commandModel = commandModel;
            _configurationProvider = configurationProvider;
            _logger = logger;

            // Read once and shared by every row, so certificates added to the store later appear
            // only when the page is built again.
            var certificates = new CertificateProvider().GetCertificates();
            CertificateGroups = certificateQueryModel.CertificateGroups.Select(g =>
            {
                // When the type implements IRequireApplicationResources, it receives the resources
                // before LocalizedString is first called on it.
                var presenter = new Common.Activator().CreateInstance<IPresenter>(g.Presenter.AssemblyQualifiedName, g.Presenter.FileLocation, logger, out var requireResources, DefaultCompatibilityProvider.Instance);
                if (requireResources)
                {
                    (presenter as IRequireApplicationResources)?.SetApplicationResources(applicationResources);
                }

                return new CertificateGroupViewModel
                {
                    Id = g.Id,
                    Title = presenter.LocalizedString(g.TitleKey, CultureInfo.CurrentUICulture),
                    UseEncryption = g.UseEncryption,
                    Thumbprint = g.Thumbprint,
                    Certificates = certificates,
                };
            }).ToList();
            ApplyCommand = new RelayCommand(Apply);
        }

        public IList<CertificateGroupViewModel> CertificateGroups { get; }

        public ICommand ApplyCommand { get; }

        public override Visibility Visibility => CertificateGroups.Any() ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Sets each group's certificate and encryption, and registers its endpoints again; persists the configuration on success.
        /// </summary>
        private async void Apply()
        {
            // The loop runs off the UI thread, and Message is assigned after the await on the
            // caller's context.
            Message = await Task.Run(() =>
            {
                RegistrationResult result = null;
                foreach (var group in CertificateGroups)
                {
                    // The thumbprint and flag must reach the group before registration, because
                    // registration picks http or https from UseEncryption. SetCertificate throws
                    // when a non-null thumbprint is not in the store.
                    _commandModel.SetCertificate(group.Thumbprint, group.Id);
                    _commandModel.SetUseEncryption(group.UseEncryption, group.Id);
                    result = _commandModel.ApplyCertificatesAndRegisterAllEndpointsRelatedToGroup(group.Id, null);
                    // After a failure the loop ends, so later groups are neither updated nor
                    // registered, and result holds that failure.
                    if (!result.ResultType.SuccessOrWarning())
                    {
                        break;
                    }
                }

                // Only the last result handled decides whether to persist; groups registered
                // before a failure stay registered.
                if (result.ResultType.SuccessOrWarning())
                {
                    _configurationProvider.PersistCertificateConfiguration(_certificateQueryModel);
                }

                return StatusMessageProvider.GetMessage(result, ApplyStatus.TheOperationCompletedSuccessfully, _logger, MessageSource.UI);
            });
        }
    }
}
