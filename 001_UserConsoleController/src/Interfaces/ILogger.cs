namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// Writes entries to the application's log.
    /// </summary>
    public interface ILogger
    {
        void LogError(string entry);

        void LogInfo(string entry);
    }
}
