/*
 * Unit tests of the rules behind the command-line jobs: how arguments are parsed and combined, how
 * the management server address is chosen, how results map to numbers and messages, how the
 * configuration round-trips through the file, and how the activator checks the types it creates.
 * The class derives from the command-line base class for its configuration file, certificate and
 * cleanup. Each test uses its own data model, with a logger that discards everything.
 */
using System;
using System.Globalization;
using System.Linq;
using VideoOS.Common.EnvironmentServices;
using VideoOS.ServerConfigurator.CertificateConfigurator;
using VideoOS.ServerConfigurator.CertificateConfigurator.UI;
using VideoOS.ServerConfigurator.CertificateRegistration;
using VideoOS.ServerConfigurator.CertificateUtilities;
using VideoOS.ServerConfigurator.Common;
using VideoOS.ServerConfigurator.ConfigurationProvider;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.ServerConfigurator.MainApp;
using Xunit;

namespace VideoOS.ServerConfigurator.Tests
{
    /// <summary>
    /// The rules that the command-line jobs rest on.
    /// </summary>
    public class RuleTests : CommandLineTestBase
    {
        /// <summary>
        /// Created again for each test, because xUnit makes a new instance for every test.
        /// </summary>
        private readonly ServerConfiguratorDataModel _dataModel = new ServerConfiguratorDataModel(new NoLogger(), new CertificateProvider(), new DnsService());

        [Fact]
        public void Arguments_TakeNamesInAnyCaseAndValuesAfterTheFirstEqualsSign()
        {
            // The option name is upper case, and the value holds a second "=" in its query.
            // Everything after the first "=" must become the address.
            var arguments = new ArgumentsInterpreter(new[] { "/REGISTER", "/managementserveraddress=http://ms/?a=b" });

            Assert.True(arguments.Register);
            Assert.Equal(new Uri("http://ms/?a=b"), arguments.ManagementServerAddress);
            Assert.False(arguments.InvalidOptions || arguments.InvalidOptionValue);
        }

        [Fact]
        public void Arguments_UiOptionsDoNotCombineWithActions()
        {
            // The test expects this page number to be rejected as a value, while page 1 is
            // accepted below.
            Assert.True(new ArgumentsInterpreter(new[] { "/showpage=2" }).InvalidOptionValue);
            // A UI option combined with an action is an invalid combination, not an invalid value.
            Assert.True(new ArgumentsInterpreter(new[] { "/showpage=1", "/register" }).InvalidOptions);
            // Two UI options together are allowed and keep the application out of console mode.
            Assert.False(new ArgumentsInterpreter(new[] { "/showpage=1", "/showerror=3" }).RunWithConsole);
        }

        [Fact]
        public void ManagementServer_IsTheLocalOneUntilOverridden()
        {
            var given = new Uri("http://ms:8080/");
            _dataModel.SetManagementServer(given);
            // The Boolean argument has no effect on an address that was set explicitly.
            Assert.Equal(given, _dataModel.GetManagementServer(true));

            _dataModel.LocalManagementServer = true;
            Assert.True(_dataModel.UseLocalManagementServer());
            // Once the local flag is set, the address comes from this machine's host name instead.
            // True selects https and false selects http.
            Assert.Equal(new Uri($"https://{_dataModel.HostName}/"), _dataModel.GetManagementServer(true));
            Assert.Equal(new Uri($"http://{_dataModel.HostName}/"), _dataModel.GetManagementServer(false));

            _dataModel.SetOverrideLocalManagementServer(true);
            Assert.False(_dataModel.UseLocalManagementServer());
            // The override brings back the address that was set explicitly.
            Assert.Equal(given, _dataModel.GetManagementServer(true));
        }

        [Fact]
        public void NumericResults_AreZeroOnSuccessAndNameTheirStatusOtherwise()
        {
            var success = new RegistrationResult(RegisterClientStatus.RegistrationSucceeded);
            var denied = new RegistrationResult(SetServerAddressStatus.AccessDeniedNeedToRunWizard);

            // A success maps to 0 and counts as success or warning; an access-denied status does
            // not.
            Assert.Equal(0, success.GetNumericResult());
            Assert.True(success.ResultType.SuccessOrWarning());
            Assert.False(denied.ResultType.SuccessOrWarning());
            // The message built from a status must equal the message looked up from that status's
            // number alone, so a number returned as an exit code can be turned back into the same
            // text.
            Assert.Equal(StatusMessageProvider.GetMessage(denied, RegisterClientStatus.RegistrationSucceeded, new NoLogger(), MessageSource.Registration),
                StatusMessageProvider.GetMessage(denied.GetNumericResult()));
            Assert.Equal("Registration succeeded.", StatusMessageProvider.GetMessage(success, RegisterClientStatus.RegistrationSucceeded, new NoLogger(), MessageSource.Registration));
            // The message for -3 must include the number itself.
            Assert.Contains("-3", StatusMessageProvider.GetMessage(-3));
        }

        [Fact]
        public void Configuration_WrittenIsReadBack()
        {
            WriteConfiguration();
            var provider = new CommonConfigurationProvider(new NoLogger(), new FileService(), new DirectoryService(), new ApplicationResources());
            provider.LoadCertificateConfiguration(_dataModel);
            // The certificate, encryption, server address and culture are changed before anything
            // is written, so the read-back below can only pass if all of them were persisted.
            _dataModel.SetCertificate(Certificate.Thumbprint, StreamingGroup);
            _dataModel.SetUseEncryption(true, StreamingGroup);
            _dataModel.SetManagementServer(new Uri("https://ms:443/"));
            _dataModel.ApplicationUICulture = new CultureInfo("da-DK");
            // Each cast picks a different overload, and each overload writes a different part of
            // the data model to the file.
            provider.PersistCertificateConfiguration((IServerCertificateQueryModel)_dataModel);
            provider.PersistCertificateConfiguration((IClientRegistrationQueryModel)_dataModel);
            provider.PersistCertificateConfiguration((IApplicationSettingsQueryModel)_dataModel);

            var readBack = new ServerConfiguratorDataModel(new NoLogger(), new CertificateProvider(), new DnsService());
            provider.LoadCertificateConfiguration(readBack);

            var group = readBack.CertificateGroups.Single(g => g.Id == StreamingGroup);
            Assert.Equal(Certificate.Thumbprint, group.Thumbprint);
            Assert.True(group.UseEncryption);
            Assert.Equal(new[] { 8000, 8001 }, group.Endpoints.Select(e => e.Port));
            // The address was set with an explicit :443. The expected URI has none, but Uri
            // equality treats the default https port the same as no port.
            Assert.Equal(new Uri("https://ms/"), readBack.GetManagementServer(false));
            Assert.Equal("da-DK", readBack.ApplicationUICulture.Name);
        }

        [Fact]
        public void Activator_RefusesATypeThatIsNotWhatIsAskedFor()
        {
            // The type name given is ApplicationResources, which is not an IPresenter, so creating
            // it must throw instead of returning an object of the wrong type.
            Assert.Throws<InvalidOperationException>(() => new Common.Activator().CreateInstance<IPresenter>(
                typeof(ApplicationResources).AssemblyQualifiedName, null, new NoLogger(), out _, DefaultCompatibilityProvider.Instance));
        }

        /// <summary>
        /// A logger that discards every entry, so rule tests write no log file.
        /// </summary>
        private class NoLogger : ILogger
        {
            public void LogError(string entry)
            {
            }

            public void LogInfo(string entry)
            {
            }
        }
    }
}
