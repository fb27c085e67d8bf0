namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The wait dialog, shown while an action of the command line runs; it stays open until the application lets it close.
    /// </summary>
    public partial class ProgressWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
