/*
 * Executes one console-mode command chosen from the parsed arguments and turns its outcome into a
 * process exit code. Run checks argument validity first, then dispatches in a fixed priority:
 * help, group listing, encryption change, registration; any other combination prints usage and
 * fails. The encryption and registration paths call the command model, save configuration through
 * the configuration provider only on a success or warning result, and print a status message. In
 * the startup code all three model interfaces are backed by the same data model, which already has
 * the argument values applied before Run is called.
 */
using System;
using System.Globalization;
using System.Linq;
using VideoOS.ServerConfigurator.CertificateConfigurator.UI;
using VideoOS.ServerConfigurator.CertificateRegistration;
using VideoOS.ServerConfigurator.Common;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.ServerConfigurator.MainApp.Properties;

namespace VideoOS.ServerConfigurator.MainApp
{
    public class CommandLineRunner
    {
        private const string ServerToServerId = "549DF21D-047C-456B-958E-99E65DD8B3EC";
        private const string ImageServerId = "84430EB7-847C-422D-AA00-7915CD0D7A65";
        private const string MobileServerId = "76CFC719-A852-4210-913E-703EADAB139A";
        private readonly IArgumentsInterpreter _argumentsInterpreter;
        private readonly ILogger _logger;
        private readonly ICommonConfigurationProvider _configurationProvider;
        private readonly ICertificateCmdModel _commandModel;
        private readonly IClientRegistrationQueryModel _registrationQueryModel;
        private readonly IServerCertificateQueryModel _certificateQueryModel;

        public CommandLineRunner(
            IArgumentsInterpreter argumentsInterpreter,
            ILogger logger,
            ICommonConfigurationProvider configurationProvider,
            ICertificateCmdModel commandModel,
            IClientRegistrationQueryModel registrationQueryModel,
            IServerCertificateQueryModel certificateQueryModel)
        {
            _argumentsInterpreter = argumentsInterpreter ?? throw new ArgumentNullException(nameof(argumentsInterpreter));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _commandModel = commandModel ?? throw new ArgumentNullException(nameof(commandModel));
            _registrationQueryModel = registrationQueryModel ?? throw new ArgumentNullException(nameof(registrationQueryModel));
            _certificateQueryModel = certificateQueryModel ?? throw new ArgumentNullException(nameof(certificateQueryModel));
        }

        /// <summary>
        /// Returns either a ReturnCode value or the numeric result of an operation. A value error
        /// is checked before anything else, so an invalid value yields -3 even when action flags
        /// are set. The action flags are then tested in order and only the first one set runs; for
        /// example, help plus register prints usage and returns 0 without registering.
        /// </summary>
        public int Run()
        {
            if (_argumentsInterpreter.InvalidOptionValue)
            {
                Console.WriteLine(FormattableString.Invariant($"Invalid value specified for one or more arguments."));
                _logger.LogError(FormattableString.Invariant($"Invalid value specified for one or more arguments."));
                return (int)ReturnCode.InvalidArgumentValue;
            }

            if (!_argumentsInterpreter.InvalidOptions)
            {
                if (_argumentsInterpreter.ShowHelp)
                {
                    ArgumentsInterpreter.PrintUsage();
                    return (int)ReturnCode.Success;
                }

                if (_argumentsInterpreter.ListGroups)
                {
                    ListCertificateGroups();
                    return (int)ReturnCode.Success;
                }

                // Both encryption flags take the same path, because the enable or disable choice
                // was already written into the model per group before Run; ApplyEncryption only
                // applies the model's current state.
                if (_argumentsInterpreter.EnableEncrypt || _argumentsInterpreter.DisableEncrypt)
                {
                    return ApplyEncryption();
                }

                if (_argumentsInterpreter.Register)
                {
                    return Register(_argumentsInterpreter.ManagementServerAddress);
                }
            }

            // Reached when options were invalid or no recognised action flag was set; prints the
            // error, then the usage text, and returns -2.
            Console.WriteLine(FormattableString.Invariant($"Invalid or incompatible arguments specified."));
            _logger.LogError(FormattableString.Invariant($"Invalid or incompatible arguments specified."));
            Console.WriteLine();
            ArgumentsInterpreter.PrintUsage();
            return (int)ReturnCode.InvalidArguments;
        }

        /// <summary>
        /// The header appears only when at least one group exists, so an empty list prints nothing.
        /// Each title is resolved in the invariant culture by a presenter created separately for
        /// that group.
        /// </summary>
        private void ListCertificateGroups()
        {
            if (_certificateQueryModel.CertificateGroups.Count() > 0)
                Console.WriteLine(FormattableString.Invariant($"Groups found on this PC:"));
            foreach (var group in _certificateQueryModel.CertificateGroups)
            {
                var presenter = GetPresenter(group.Presenter);

                var title = presenter.LocalizedString(group.TitleKey, CultureInfo.InvariantCulture);
                Console.WriteLine(FormattableString.Invariant($"  Found '{title}' group with ID = {group.Id}"));
            }
        }

        /// <summary>
        /// Creates the presenter type named by the definition from its file location. A new
        /// ApplicationResources is handed over only when the activator reports that resources are
        /// required and the instance implements IRequireApplicationResources; otherwise nothing is
        /// set.
        /// </summary>
        private IPresenter GetPresenter(ImplementationDefinition presenterDefinition)
        {
            var applicationResources = new ApplicationResources();
            IActivator activator = new Common.Activator();
            var presenter = activator.CreateInstance<IPresenter>(presenterDefinition.AssemblyQualifiedName, presenterDefinition.FileLocation, _logger, out var requireResources, DefaultCompatibilityProvider.Instance);
            if (requireResources)
            {
                (presenter as IRequireApplicationResources)?.SetApplicationResources(applicationResources);
            }
            return presenter;
        }

        private int ApplyEncryption()
        {
            // An empty group id means no group argument was given, so certificates are applied and
            // endpoints registered for everything installed; otherwise only for the chosen group.
            var result = _argumentsInterpreter.CertificateGroup == Guid.Empty ? 
                _commandModel.ApplyCertificatesAndRegisterAllEndpointsInstalled(null) : 
                _commandModel.ApplyCertificatesAndRegisterAllEndpointsRelatedToGroup(_argumentsInterpreter.CertificateGroup, null);

            // Saving only after a success or warning leaves the stored configuration unchanged
            // when the operation fails; the exit code comes from the result either way.
            if(result.ResultType.SuccessOrWarning())
            {
                _configurationProvider.PersistCertificateConfiguration(_certificateQueryModel);
            }

            Console.WriteLine(StatusMessageProvider.GetMessage(result, ApplyStatus.TheOperationCompletedSuccessfully, _logger, CertificateConfigurator.UI.MessageSource.UI));

            return result.GetNumericResult();
        }
        
        /// <summary>
        /// With no address argument, registration starts directly. With one, its scheme sets the
        /// HTTPS preference, and when the local management server is in use the address must equal
        /// the current one; otherwise the command stops with AccessDeniedNeedToRunWizard and
        /// registers nothing.
        /// </summary>
        private int Register(Uri managementServerAddress)
        {
            RegistrationResult result;
            if (managementServerAddress != null)
            {
                var preferHttps = managementServerAddress.Scheme == Uri.UriSchemeHttps;
                _commandModel.SetPreferredSecureState(preferHttps);
                if (_registrationQueryModel.UseLocalManagementServer())
                {
                    var oldAddress = _registrationQueryModel.GetManagementServer(preferHttps);
                    if (managementServerAddress.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                    {
                        managementServerAddress = new UriBuilder(managementServerAddress.Scheme, _registrationQueryModel.HostName, managementServerAddress.Port).Uri;
                    }

                    if (!managementServerAddress.Equals(oldAddress))
                    {
                        result = new RegistrationResult(SetServerAddressStatus.AccessDeniedNeedToRunWizard);
                        Console.WriteLine(StatusMessageProvider.GetMessage(result, null, _logger, MessageSource.Registration));
                        return result.GetNumericResult();
                    }
                }
            }

            // Registers every installed endpoint, then saves the configuration through the
            // registration query model view of the data, but only on success or warning.
            result = _commandModel.RegisterAllEndpointsInstalled(null);
            if (result.ResultType.SuccessOrWarning())
            {
                _configurationProvider.PersistCertificateConfiguration(_registrationQueryModel);
            }

            Console.WriteLine(StatusMessageProvider.GetMessage(result, RegisterClientStatus.RegistrationSucceeded, _logger, MessageSource.Registration));

            return result.GetNumericResult();
        }
    }
}
