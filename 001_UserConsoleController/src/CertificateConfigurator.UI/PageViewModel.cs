using System.Windows;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// A page of the main window, and the status message it shows.
    /// </summary>
    public abstract class PageViewModel : ViewModelBase
    {
        private string _message;

        /// <summary>
        /// Gets whether the page is shown: Visible when this PC has something for it.
        /// </summary>
        public abstract Visibility Visibility { get; }

        public string Message
        {
            get { return _message; }
            protected set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Shows the message of a numeric result; 0 shows nothing.
        /// </summary>
        public void ShowErrorOrWarning(int errorMessageCode)
        {
            Message = errorMessageCode == 0 ? null : StatusMessageProvider.GetMessage(errorMessageCode);
        }
    }
}
