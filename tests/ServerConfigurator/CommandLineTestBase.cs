/*
 * Base class that replays the startup steps of MainAppStartup.Main against a real configuration
 * file and certificate. xUnit makes a new instance for each test, so each test installs
 * Certificate into the LocalMachine personal store when it starts and removes it, together with
 * the configuration file, in Dispose. A test calls WriteConfiguration or copies a file, then calls
 * Run one or more times, then reads the file back with ReadGroup. Test parallelization is turned
 * off for the whole assembly because every test shares the same configuration path, the machine
 * store and Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using VideoOS.Common.EnvironmentServices;
using VideoOS.ServerConfigurator.CertificateConfigurator;
using VideoOS.ServerConfigurator.CertificateUtilities;
using VideoOS.ServerConfigurator.Common;
using VideoOS.ServerConfigurator.ConfigurationProvider;
using VideoOS.ServerConfigurator.MainApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoOS.ServerConfigurator.Tests
{
    /// <summary>
    /// Runs the steps of MainAppStartup.Main on the command line, with a configuration file and a certificate of the test's own.
    /// </summary>
    public abstract class CommandLineTestBase : IDisposable
    {
        /// <summary>
        /// These are static, so they are new for each test run but the same across all tests in the
        /// process.
        /// </summary>
        protected static readonly Guid ServerGroup = Guid.NewGuid();
        protected static readonly Guid StreamingGroup = Guid.NewGuid();
        /// <summary>
        /// A certificate embedded in the code as DER bytes, so the tests need neither a certificate
        /// file nor a certificate authority.
        /// </summary>
        protected readonly X509Certificate2 Certificate = new X509Certificate2(Convert.FromBase64String(
            "MIIBmTCCAT+gAwIBAgIUaY1twYYmLHSrzFIWRl1O7ggoWjowCgYIKoZIzj0EAwIwITEfMB0GA1UEAwwWU2VydmVyQ29uZmlndXJhdG9yVGVzdDAgFw0yNjEyMTEwNDQ1NTFaGA8yMTI2MTExNzA0NDU1MVowITEfMB0GA1UEAwwWU2VydmVyQ29uZmlndXJhdG9yVGVzdDBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABFlu5OrE1nI8ngFk95e7DKDvpMPUnz8UzY6+BX3fuehdJ9yIq0U3yEDB8Ol1CBpNGYRTNMa+eakmPKW8nkBA80GjUzBRMB0GA1UdDgQWBBSPOWrh/XbvH3yjjrT2NJgwDZ/UOjAfBgNVHSMEGDAWgBSPOWrh/XbvH3yjjrT2NJgwDZ/UOjAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIQCKYhYqQUfs0bum44FMKKAZgIzzsbU1QHL7AfGu77XsHgIgP2WfZ79v6xU13S+yEAhyHvy+yx+Ljn73hKNVdJuGndk="));
        /// <summary>
        /// A fixed path under CommonApplicationData, the same one the application reads. It is
        /// shared by every test, and Dispose deletes it.
        /// </summary>
        protected readonly string ConfigurationFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VideoOS", "Server Configurator", "ServerConfigurator.xml");
        protected readonly int Port = FreePort();
        /// <summary>
        /// Set by each Run, so it holds the log path of the latest run.
        /// </summary>
        protected string LogFile;

        protected CommandLineTestBase()
        {
            // Writing to the LocalMachine store needs rights to change machine-wide certificates.
            UseStore(store => store.Add(Certificate));
        }

        public void Dispose()
        {
            UseStore(store => store.Remove(Certificate));
            // File.Delete does not throw when the file is missing, so tests that never wrote a
            // configuration still clean up without error.
            File.Delete(ConfigurationFile);
        }

        /// <summary>
        /// Writes the configuration: two certificate groups of two endpoints each, on a management server at <see cref="Port"/>.
        /// </summary>
        protected void WriteConfiguration(bool localManagementServer = false)
        {
            // Each group gets endpoints named titleKey plus "A" and plus "B", on port and port +
            // 1. For the server group that gives ServerCertificateA on 7000 and ServerCertificateB
            // on 7001.
            XElement Group(Guid id, string titleKey, int port) => new XElement("CertificateGroup",
                new XAttribute("id", id), new XAttribute("titleKey", titleKey),
                new XAttribute("presenter", typeof(ResourcePresenter).AssemblyQualifiedName),
                new XElement("Endpoint", new XAttribute("name", titleKey + "A"), new XAttribute("port", port)),
                new XElement("Endpoint", new XAttribute("name", titleKey + "B"), new XAttribute("port", port + 1)));
            // XElement.Save does not create missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFile));
            new XElement("ServerConfigurator",
                new XAttribute("managementServer", $"http://localhost:{Port}/"),
                new XAttribute("localManagementServer", localManagementServer),
                Group(ServerGroup, "ServerCertificate", 7000),
                Group(StreamingGroup, "StreamingMediaCertificate", 8000)).Save(ConfigurationFile);
        }

        protected XElement ReadGroup(Guid id)
        {
            // Single throws when no group, or more than one group, has the given id.
            return XElement.Load(ConfigurationFile).Elements("CertificateGroup").Single(g => (Guid)g.Attribute("id") == id);
        }

        /// <summary>
        /// Runs the command line as MainAppStartup.Main does, and returns the exit code and what was printed.
        /// </summary>
        protected (int code, string output) Run(params string[] args)
        {
            // Builds the same objects, in the same order, as the command-line path of startup. A
            // new logger and provider are made for each call.
            var argumentInterpreter = new ArgumentsInterpreter(args);
            var applicationResources = new ApplicationResources();
            var loggerProvider = new LoggerProvider(applicationResources);
            var logger = new LoggerWrapper(loggerProvider.Logger, loggerProvider.LogFileProvider);
            LogFile = logger.LogFilePath;
            var configurationProvider = new CommonConfigurationProvider(logger, new FileService(), new DirectoryService(), applicationResources);
            var output = new StringWriter();
            var console = Console.Out;
            // Everything the job prints goes to this writer until the finally block puts the
            // console back, even when the job throws.
            Console.SetOut(output);
            try
            {
                using (var dataModel = new ServerConfiguratorDataModel(logger, new CertificateProvider(), new DnsService()))
                {
                    try
                    {
                        // Calls the private static startup method through reflection, so any
                        // exception it throws arrives wrapped in a TargetInvocationException.
                        typeof(MainAppStartup).GetMethod("LoadAndInitializeConfiguration", BindingFlags.NonPublic | BindingFlags.Static)
                            .Invoke(null, new object[] { configurationProvider, dataModel, argumentInterpreter });
                    }
                    catch (TargetInvocationException e) when (e.InnerException is InvalidOperationException || e.InnerException is KeyNotFoundException)
                    {
                        // An unknown group or certificate during loading is turned into an
                        // invalid-value flag, so the runner prints the invalid-value message and
                        // returns -3, as the invalid-value tests expect. Any other exception still
                        // propagates.
                        argumentInterpreter.InvalidOptionValue = true;
                    }

                    // The data model is passed for three parameters of the runner.
                    var code = new CommandLineRunner(argumentInterpreter, logger, configurationProvider, dataModel, dataModel, dataModel).Run();
                    // The output is read before the data model is disposed.
                    return (code, output.ToString());
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        private static void UseStore(Action<X509Store> action)
        {
            // The personal store of the local machine is opened for writing, both to add and to
            // remove Certificate.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            action(store);
            store.Close();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
