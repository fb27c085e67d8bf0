using System.Globalization;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.ServerConfigurator.MainApp.Properties;

namespace VideoOS.ServerConfigurator.Common
{
    /// <summary>
    /// The presenter of the certificate groups whose texts are in the Server Configurator's own resources.
    /// </summary>
    public class ResourcePresenter : IPresenter
    {
        public string LocalizedString(string key, CultureInfo culture)
        {
            return Resources.ResourceManager.GetString(key, culture) ?? key;
        }
    }
}
