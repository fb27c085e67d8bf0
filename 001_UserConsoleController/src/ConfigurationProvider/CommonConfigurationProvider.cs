/*
 * Keeps this PC's configuration in one XML file under the common application data folder. The root
 * element holds the management server, local flag and UI culture as attributes, plus one
 * CertificateGroup element per group with its Endpoint elements. Loading fills a
 * ServerConfiguratorDataModel from the file. Each Persist overload reads the file again, replaces
 * only its own part and writes the whole document back, so saving one part keeps what the others
 * wrote.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VideoOS.Common.EnvironmentServices;
using VideoOS.ServerConfigurator.CertificateConfigurator;
using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator.ConfigurationProvider
{
    /// <summary>
    /// Reads and writes the configuration of this PC: one XML file in the application's common data folder.
    /// </summary>
    public class CommonConfigurationProvider : ICommonConfigurationProvider
    {
        private readonly ILogger _logger;
        private readonly FileService _fileService;
        private readonly DirectoryService _directoryService;
        private readonly string _configurationFile;

        public CommonConfigurationProvider(ILogger logger, FileService fileService, DirectoryService directoryService, IApplicationResources applicationResources)
        {
            _logger = logger;
            _fileService = fileService;
            _directoryService = directoryService;
            // Example: with ApplicationResources this is the common data folder followed by
            // VideoOS\Server Configurator\ServerConfigurator.xml.
            _configurationFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                applicationResources.CompanyName, applicationResources.ServerConfiguratorInstallFolder, "ServerConfigurator.xml");
        }

        /// <summary>
        /// Loads the configuration into the data model. With no file, nothing is installed on this PC.
        /// </summary>
        public void LoadCertificateConfiguration(ServerConfiguratorDataModel dataModel)
        {
            // A missing file leaves the model with no groups and its defaults, so the encryption
            // and registration pages stay hidden.
            if (!_fileService.Exists(_configurationFile))
            {
                _logger.LogInfo(FormattableString.Invariant($"No configuration found at {_configurationFile}"));
                return;
            }

            var configuration = XElement.Parse(_fileService.ReadAllText(_configurationFile));
            // A missing attribute counts as false, while a value that is not a boolean throws
            // FormatException.
            dataModel.LocalManagementServer = (bool?)configuration.Attribute("localManagementServer") ?? false;
            var managementServer = (string)configuration.Attribute("managementServer");
            if (managementServer != null)
            {
                // new Uri throws on a relative or malformed address.
                dataModel.SetManagementServer(new Uri(managementServer));
            }

            var culture = (string)configuration.Attribute("uiCulture");
            if (culture != null)
            {
                // An unknown culture name throws CultureNotFoundException.
                dataModel.ApplicationUICulture = new CultureInfo(culture);
            }

            foreach (var group in configuration.Elements("CertificateGroup"))
            {
                // The id and each endpoint port are required, and their casts throw when the
                // attribute is absent; the other attributes may be missing and become null.
                dataModel.AddCertificateGroup(new CertificateGroup
                {
                    Id = (Guid)group.Attribute("id"),
                    TitleKey = (string)group.Attribute("titleKey"),
                    Presenter = new ImplementationDefinition
                    {
                        AssemblyQualifiedName = (string)group.Attribute("presenter"),
                        FileLocation = (string)group.Attribute("presenterFile"),
                    },
                    Thumbprint = (string)group.Attribute("thumbprint"),
                    UseEncryption = (bool?)group.Attribute("useEncryption") ?? false,
                    Endpoints = group.Elements("Endpoint").Select(e => new Endpoint { Name = (string)e.Attribute("name"), Port = (int)e.Attribute("port") }).ToList(),
                });
            }
        }

        public void PersistCertificateConfiguration(IServerCertificateQueryModel certificateQueryModel)
        {
            Persist(configuration =>
            {
                // Old groups are removed first, so the file lists exactly the current groups; root
                // attributes stay.
                configuration.Elements("CertificateGroup").Remove();
                configuration.Add(certificateQueryModel.CertificateGroups.Select(g => new XElement("CertificateGroup",
                    new XAttribute("id", g.Id),
                    new XAttribute("titleKey", g.TitleKey),
                    new XAttribute("presenter", g.Presenter.AssemblyQualifiedName),
                    g.Presenter.FileLocation == null ? null : new XAttribute("presenterFile", g.Presenter.FileLocation),
                    g.Thumbprint == null ? null : new XAttribute("thumbprint", g.Thumbprint),
                    new XAttribute("useEncryption", g.UseEncryption),
                    g.Endpoints.Select(e => new XElement("Endpoint", new XAttribute("name", e.Name), new XAttribute("port", e.Port))))));
            });
        }

        public void PersistCertificateConfiguration(IClientRegistrationQueryModel registrationQueryModel)
        {
            // Passing false stores the http form of a local address; a null address removes the
            // attribute.
            Persist(configuration => configuration.SetAttributeValue("managementServer", registrationQueryModel.GetManagementServer(false)));
        }

        public void PersistCertificateConfiguration(IApplicationSettingsQueryModel applicationSettingsQueryModel)
        {
            // Stores the culture name, such as de-DE, which LoadCertificateConfiguration reads
            // back.
            Persist(configuration => configuration.SetAttributeValue("uiCulture", applicationSettingsQueryModel.ApplicationUICulture.Name));
        }

        private void Persist(Action<XElement> update)
        {
            // Read again on every save, so each update sees what the other overloads wrote.
            var configuration = _fileService.Exists(_configurationFile)
                ? XElement.Parse(_fileService.ReadAllText(_configurationFile))
                : new XElement("ServerConfigurator");
            update(configuration);
            _directoryService.CreateDirectory(Path.GetDirectoryName(_configurationFile));
            _fileService.WriteAllText(_configurationFile, configuration.ToString());
            _logger.LogInfo(FormattableString.Invariant($"Configuration written to {_configurationFile}"));
        }
    }
}
