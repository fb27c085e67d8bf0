using System;
using System.Reflection;
using System.Resources;

namespace VideoOS.Installer.Setup
{
    /// <summary>
    /// Contains extensions for <see cref="ResourceManager"/>.
    /// </summary>
    public static class ResourceManagerExtensions
    {
        /// <summary>
        /// Sets the <c>resourceMan</c> field of a generated localization class with the specified <see cref="ResourceManager"/>
        /// to make the class work with the given <c>ResourceManager</c>.
        /// </summary>
        /// <param name="resourceManager">The desired <c>ResourceManager</c> instance.</param>
        /// <param name="resourceManagerType">Specifies <c>resourceMan</c> type.</param>
        /// <returns>Always <c>true</c>.</returns>
        internal static bool AttachToDesignerClass(this ResourceManager resourceManager, Type resourceManagerType)
        {
            // The name must match the private static field in the generated class, or GetField
            // returns null and SetValue throws.
            FieldInfo resourceManagerField = resourceManagerType.GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
            // A null target is used because the field is static. The generated property then
            // returns this manager.
            resourceManagerField.SetValue(null, resourceManager);
            // Always return true since we are not interested in this value that much.
            return true;
        }
    }
}
