using System.Globalization;

namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// Gives the texts of a certificate group.
    /// </summary>
    public interface IPresenter
    {
        string LocalizedString(string key, CultureInfo culture);
    }
}
