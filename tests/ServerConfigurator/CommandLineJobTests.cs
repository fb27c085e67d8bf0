using System;
using System.IO;
using System.Linq;
using VideoOS.ServerConfigurator.Common;
using Xunit;

namespace VideoOS.ServerConfigurator.Tests
{
    /// <summary>
    /// The jobs of the Server Configurator's command line.
    /// </summary>
    public class CommandLineJobTests : CommandLineTestBase
    {
        [Fact]
        public void Help_PrintsUsage()
        {
            var (code, output) = Run("/help");

            Assert.Equal(0, code);
            Assert.Contains("/listcertificategroups", output);
        }

        [Fact]
        public void ListCertificateGroups_PrintsEachGroupOfTheShippedConfiguration()
        {
            // The configuration folder may not exist yet, and File.Copy does not create it.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFile));
            // Uses the configuration file shipped next to the test assembly, overwriting any file
            // that an earlier test left, so the two group IDs checked below are the ones in that
            // file, not the base class's random ones.
            File.Copy(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "ServerConfigurator.xml"), ConfigurationFile, true);

            var (code, output) = Run("/listcertificategroups");

            Assert.Equal(0, code);
            Assert.Contains("Groups found on this PC:", output);
            Assert.Contains("Found 'Server certificate' group with ID = 28e7635a-4b0a-4078-8fac-80ddd5a8b5dc", output);
            Assert.Contains("Found 'Streaming media certificate' group with ID = f2e88d89-2761-4cd9-aeb4-6b2b9509b53e", output);
        }

        [Fact]
        public void EnableEncryption_SetsCertificateAndRegistersHttpsEndpoints()
        {
            WriteConfiguration();
            using (var managementServer = new ManagementServer.ManagementServer(Port))
            {
                var (code, output) = Run("/enableencryption", $"/thumbprint={Certificate.Thumbprint}", $"/certificategroup={ServerGroup}");

                Assert.Equal(0, code);
                Assert.Contains("The operation completed successfully.", output);
                Assert.Equal(new[] { "ServerCertificateA=https://", "ServerCertificateB=https://" }, managementServer.Registrations.Select(r => r.Substring(0, r.IndexOf("//") + 2)));
            }

            Assert.Equal(Certificate.Thumbprint, (string)ReadGroup(ServerGroup).Attribute("thumbprint"));
            Assert.True((bool)ReadGroup(ServerGroup).Attribute("useEncryption"));
            Assert.False((bool)ReadGroup(StreamingGroup).Attribute("useEncryption"));
        }

        [Theory]
        [InlineData("/thumbprint=0000000000000000000000000000000000000000", "")]
        [InlineData("", "/certificategroup=11111111-2222-3333-4444-555555555555")]
        public void EnableEncryption_UnknownCertificateOrGroup_IsAnInvalidValue(string thumbprint, string group)
        {
            WriteConfiguration();
            // Blank entries are dropped, so each case keeps the valid argument it does not
            // replace. The second case becomes {"/enableencryption", "/thumbprint=<test
            // certificate>", "/certificategroup=1111..."}, and the first has no group argument at
            // all.
            var args = new[] { "/enableencryption", thumbprint.Length > 0 ? thumbprint : $"/thumbprint={Certificate.Thumbprint}", group }.Where(a => a.Length > 0).ToArray();

            var (code, output) = Run(args);

            Assert.Equal(-3, code);
            Assert.Contains("Invalid value specified for one or more arguments.", output);
        }

        [Fact]
        public void DisableEncryption_RegistersHttpEndpointsOfAllGroups()
        {
            WriteConfiguration();
            using (var managementServer = new ManagementServer.ManagementServer(Port))
            {
                // The exit code of this enabling run is not checked; it is only there so that the
                // disabling run has encryption to turn off.
                Run("/enableencryption", $"/thumbprint={Certificate.Thumbprint}");
                var (code, _) = Run("/disableencryption");

                Assert.Equal(0, code);
                Assert.Equal(4, managementServer.Registrations.Count(r => r.Contains("=http://")));
            }

            Assert.False((bool)ReadGroup(StreamingGroup).Attribute("useEncryption"));
            Assert.Null(ReadGroup(StreamingGroup).Attribute("thumbprint"));
        }

        [Fact]
        public void Register_RegistersAllEndpointsWithTheGivenManagementServer()
        {
            WriteConfiguration();
            File.WriteAllText(ConfigurationFile, File.ReadAllText(ConfigurationFile).Replace($"localhost:{Port}", $"localhost:{Port + 1}"));
            using (var managementServer = new ManagementServer.ManagementServer(Port))
            {
                var (code, output) = Run("/register", $"/managementserveraddress=http://127.0.0.1:{Port}/");

                Assert.Equal(0, code);
                Assert.Contains("Registration succeeded.", output);
                Assert.Equal(4, managementServer.Registrations.Count);
                // The registered address joins the machine's host name with endpoint port 7000 and
                // the endpoint name, both from WriteConfiguration.
                Assert.Contains($"ServerCertificateA=http://{System.Net.Dns.GetHostName()}:7000/ServerCertificateA/", managementServer.Registrations);
            }

            // The address given on the command line is written back to the configuration file.
            Assert.Contains($"127.0.0.1:{Port}/", File.ReadAllText(ConfigurationFile));
        }

        [Fact]
        public void Register_ManagementServerNotAnswering_FailsWithItsMessage()
        {
            WriteConfiguration();

            var (code, output) = Run("/register");

            Assert.NotEqual(0, code);
            Assert.Contains("The management server is not available.", output);
        }

        [Fact]
        public void Register_OtherAddressThanTheLocalManagementServer_IsRefusedUnlessOverridden()
        {
            // With localManagementServer set, the first run must be refused with code 3 and send
            // nothing. The same run with /overridelocalmanagementserver then registers all four
            // endpoints.
            WriteConfiguration(localManagementServer: true);
            using (var managementServer = new ManagementServer.ManagementServer(Port))
            {
                var (code, output) = Run("/register", $"/managementserveraddress=http://127.0.0.1:{Port}/");

                Assert.Equal(3, code);
                Assert.Contains("The management server is installed on this PC.", output);
                Assert.Empty(managementServer.Registrations);

                (code, _) = Run("/register", $"/managementserveraddress=http://127.0.0.1:{Port}/", "/overridelocalmanagementserver");

                Assert.Equal(0, code);
                Assert.Equal(4, managementServer.Registrations.Count);
            }
        }

        /// <summary>
        /// The first three cases expect -2: an unknown option, two actions at once, and an action
        /// without its required thumbprint. The last case expects -3 because the option is known
        /// but its value is not a GUID.
        /// </summary>
        [Theory]
        [InlineData(-2, "/nosuchoption")]
        [InlineData(-2, "/register", "/listcertificategroups")]
        [InlineData(-2, "/enableencryption")]
        [InlineData(-3, "/certificategroup=notaguid")]
        public void InvalidArguments_PrintMessageAndFail(int expectedCode, params string[] args)
        {
            var (code, output) = Run(args);

            Assert.Equal(expectedCode, code);
            Assert.Contains("Invalid", output);
        }

        [Fact]
        public void Log_IsWrittenToTheApplicationsCommonDataFolder()
        {
            Run("/nosuchoption");

            // LogFile was set by the Run call above. The log folder is expected under
            // CommonApplicationData, then the company name, then the install folder name.
            var resources = new ApplicationResources();
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), resources.CompanyName, resources.ServerConfiguratorInstallFolder);
            Assert.Equal(folder, Path.GetDirectoryName(LogFile));
            Assert.Contains("Invalid or incompatible arguments specified.", File.ReadAllText(LogFile));
        }
    }
}
