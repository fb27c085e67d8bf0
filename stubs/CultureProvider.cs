// A small working replacement for the maker's VideoOS.Utilities.Globalization library, which no package registry serves:
// only what the Server Configurator calls.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace VideoOS.Utilities.Globalization
{
    /// <summary>
    /// Tells the cultures that an assembly has resources for: its neutral language and each satellite assembly beside it.
    /// </summary>
    public class CultureProvider
    {
        private readonly Assembly _assembly;

        public CultureProvider(Assembly assembly)
        {
            _assembly = assembly;
        }

        public IEnumerable<CultureInfo> Cultures
        {
            get
            {
                var neutral = _assembly.GetCustomAttribute<NeutralResourcesLanguageAttribute>()?.CultureName ?? "en-US";
                var folder = Path.GetDirectoryName(_assembly.Location);
                var satellite = _assembly.GetName().Name + ".resources.dll";
                return new[] { new CultureInfo(neutral) }.Concat(CultureInfo.GetCultures(CultureTypes.AllCultures)
                    .Where(c => c.Name.Length > 0 && c.Name != neutral && File.Exists(Path.Combine(folder, c.Name, satellite))));
            }
        }
    }
}
