namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// A service installed on this PC, reached at http(s)://{host name}:{Port}/{Name}/.
    /// </summary>
    public class Endpoint
    {
        public string Name { get; set; }

        public int Port { get; set; }
    }
}
