namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// Names a plug-in type, and the file it is loaded from when it is not in the application.
    /// </summary>
    public class ImplementationDefinition
    {
        public string AssemblyQualifiedName { get; set; }

        public string FileLocation { get; set; }
    }
}
