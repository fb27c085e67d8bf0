/*
 * Holds the application name and the progress text for the wait dialog.
 */
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.ServerConfigurator.MainApp.Properties;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The wait dialog: which action runs.
    /// </summary>
    public class ProgressViewModel
    {
        public ProgressViewModel(IApplicationResources applicationResources, bool register, bool enableEncryption, bool disableEncryption)
        {
            ApplicationName = applicationResources.ServerConfiguratorApplicationName;
            // The flags are checked in order, so registering wins over enabling and enabling over
            // disabling; all three false gives null.
            Message = register ? Resources.ProgressRegistering
                : enableEncryption ? Resources.ProgressEnablingEncryption
                : disableEncryption ? Resources.ProgressDisablingEncryption
                : null;
        }

        public string ApplicationName { get; }

        public string Message { get; }
    }
}
