using System.Globalization;

namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// The settings of the application.
    /// </summary>
    public interface IApplicationSettingsQueryModel
    {
        /// <summary>
        /// Gets or sets the culture that the application is shown in.
        /// </summary>
        CultureInfo ApplicationUICulture { get; set; }
    }
}
