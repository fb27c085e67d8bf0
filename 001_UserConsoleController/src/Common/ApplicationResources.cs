using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator.Common
{
    /// <summary>
    /// Names of the Server Configurator, its maker and its folder.
    /// </summary>
    public class ApplicationResources : IApplicationResources
    {
        public string ServerConfiguratorApplicationName => "Server Configurator";

        public string CompanyName => "VideoOS";

        public string ServerConfiguratorInstallFolder => "Server Configurator";
    }
}
