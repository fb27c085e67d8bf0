/*
 * Resolves a plug-in type by name, either from the loaded assemblies or from a given assembly
 * file. It checks that the type fits T and reports whether it needs application resources. It then
 * creates the type through its public parameterless constructor.
 */
using System;
using System.Reflection;
using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator.Common
{
    /// <summary>
    /// Creates the plug-ins named by an <see cref="ImplementationDefinition"/>.
    /// </summary>
    public class Activator : IActivator
    {
        public T CreateInstance<T>(string assemblyQualifiedName, string fileLocation, ILogger logger, out bool requireResources, DefaultCompatibilityProvider compatibilityProvider) where T : class
        {
            // With a file, only the part before the first comma is used, so Ns.Presenter, Lib
            // becomes Ns.Presenter; both branches throw when the type is not found.
            var type = string.IsNullOrEmpty(fileLocation)
                ? Type.GetType(assemblyQualifiedName, true)
                : Assembly.LoadFrom(fileLocation).GetType(assemblyQualifiedName.Split(',')[0].Trim(), true);

            if (!compatibilityProvider.IsCompatible(type, typeof(T)))
            {
                var message = FormattableString.Invariant($"{type.AssemblyQualifiedName} can not be used as {typeof(T).Name}.");
                logger.LogError(message);
                throw new InvalidOperationException(message);
            }

            // Reported through the out parameter so the caller can hand over resources after
            // creation.
            requireResources = typeof(IRequireApplicationResources).IsAssignableFrom(type);
            return (T)System.Activator.CreateInstance(type);
        }
    }
}
