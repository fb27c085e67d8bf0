namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// A plug-in that needs the application's resources before it is used.
    /// </summary>
    public interface IRequireApplicationResources
    {
        void SetApplicationResources(IApplicationResources applicationResources);
    }
}
