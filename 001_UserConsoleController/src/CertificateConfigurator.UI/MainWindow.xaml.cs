namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The main window of the Server Configurator.
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
