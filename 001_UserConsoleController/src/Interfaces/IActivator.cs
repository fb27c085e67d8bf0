using VideoOS.ServerConfigurator.Common;

namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// Creates the plug-ins named by an <see cref="ImplementationDefinition"/>.
    /// </summary>
    public interface IActivator
    {
        /// <summary>
        /// Creates an instance of the named type, loaded from <paramref name="fileLocation"/> when given.
        /// </summary>
        /// <param name="requireResources">True when the instance needs <see cref="IRequireApplicationResources.SetApplicationResources"/>.</param>
        T CreateInstance<T>(string assemblyQualifiedName, string fileLocation, ILogger logger, out bool requireResources, DefaultCompatibilityProvider compatibilityProvider) where T : class;
    }
}
