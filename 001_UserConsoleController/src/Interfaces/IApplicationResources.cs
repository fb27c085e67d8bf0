namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// Names of the application, its maker and its folder.
    /// </summary>
    public interface IApplicationResources
    {
        string ServerConfiguratorApplicationName { get; }

        string CompanyName { get; }

        string ServerConfiguratorInstallFolder { get; }
    }
}
