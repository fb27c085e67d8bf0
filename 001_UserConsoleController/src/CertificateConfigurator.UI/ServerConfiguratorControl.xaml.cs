namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The pages of the main window, a tab each.
    /// </summary>
    public partial class ServerConfiguratorControl
    {
        public ServerConfiguratorControl()
        {
            InitializeComponent();
        }
    }
}
