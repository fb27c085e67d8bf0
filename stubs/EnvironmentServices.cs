// A small working replacement for the maker's VideoOS.Common.EnvironmentServices library, which no package registry serves:
// only what the Server Configurator calls, handed on to System.IO and System.Net.
using System.IO;
using System.Net;

namespace VideoOS.Common.EnvironmentServices
{
    /// <summary>
    /// Files of the file system.
    /// </summary>
    public class FileService
    {
        public bool Exists(string path) => File.Exists(path);

        public string ReadAllText(string path) => File.ReadAllText(path);

        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
    }

    /// <summary>
    /// Folders of the file system.
    /// </summary>
    public class DirectoryService
    {
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }

    /// <summary>
    /// The name of this PC.
    /// </summary>
    public class DnsService
    {
        public string GetHostName() => Dns.GetHostName();
    }
}
