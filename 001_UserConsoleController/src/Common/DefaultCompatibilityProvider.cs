using System;

namespace VideoOS.ServerConfigurator.Common
{
    /// <summary>
    /// Tells whether a plug-in type can serve as the type it is asked for.
    /// </summary>
    public class DefaultCompatibilityProvider
    {
        public static DefaultCompatibilityProvider Instance { get; } = new DefaultCompatibilityProvider();

        public bool IsCompatible(Type implementation, Type contract)
        {
            return contract.IsAssignableFrom(implementation) && !implementation.IsAbstract;
        }
    }
}
