using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace VideoOS.Installer.Setup
{
    /// <summary>
    /// This class is a replacement to the regular <see cref="ResourceManager"/> in the case that all resource
    /// files are located within the same assembly. It provides improved performance by not loading whole .resource
    /// files into memory before accessing individual keys.
    /// </summary>
    public class SingleAssemblyResourceManager : ResourceManager
    {
        private readonly Dictionary<string, Dictionary<string, string>> resourceSets = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleAssemblyResourceManager"/> class.
        /// </summary>
        /// <param name="baseName">A root name that is used to construct resource file names.</param>
        /// <param name="assembly">The main assembly for the resources.</param>
        public SingleAssemblyResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
        {
        }

        /// <summary>
        /// Returns the value of the string resource localized for the specified culture, falling back to the
        /// culture-neutral resources when the culture-specific resource set or key is not found.
        /// </summary>
        /// <param name="name">The name of the resource to retrieve.</param>
        /// <param name="culture">An object that represents the culture for which the resource is localized.</param>
        /// <returns>The value of the resource localized for the specified culture or taken from the fallback resources.</returns>
        /// <exception cref="MissingManifestResourceException">
        /// Thrown when the specified resource could not be found.
        /// </exception>
        public override string GetString(string name, CultureInfo culture)
        {
            culture = culture ?? CultureInfo.CurrentUICulture;
            return GetString(name, culture, false) ?? GetString(name, culture, true)
                ?? throw new MissingManifestResourceException($"Language resource not found for {name}");
        }

        private string GetString(string name, CultureInfo culture, bool fallback)
        {
            string key = fallback ? "fallback" : culture.Name;
            if (!resourceSets.ContainsKey(key))
            {
                resourceSets[key] = CreateResourceSet(culture, fallback);
            }
            return resourceSets[key] != null && resourceSets[key].TryGetValue(name, out string value) ? value : null;
        }

        /// <summary>
        /// Creates the resource set from embedded .resources file.
        /// </summary>
        /// <param name="culture">An object that represents the culture for which the resource is localized.</param>
        /// <param name="fallback">When <c>true</c> the file name will not contain the culture name.</param>
        private Dictionary<string, string> CreateResourceSet(CultureInfo culture, bool fallback)
        {
            string fileSuffix = fallback ? string.Empty : $".{culture.Name}";

            string assemblyFile = $"{BaseName}{fileSuffix}.resources";
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyFile);
            if (stream == null)
            {
                return null;
            }

            using (ResourceReader resourceReader = new ResourceReader(stream))
            {
                return resourceReader.Cast<DictionaryEntry>().ToDictionary(x => (string)x.Key, x => (string)x.Value);
            }
        }
    }
}
