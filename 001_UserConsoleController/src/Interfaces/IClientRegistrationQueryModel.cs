using System;

namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// The management server that the servers of this PC register with.
    /// </summary>
    public interface IClientRegistrationQueryModel
    {
        /// <summary>
        /// Gets the name of this PC.
        /// </summary>
        string HostName { get; }

        /// <summary>
        /// Returns true while the management server is installed on this PC and its address is not overridden.
        /// </summary>
        bool UseLocalManagementServer();

        /// <summary>
        /// Gets the management server address; the local one, with https when <paramref name="preferHttps"/>, while <see cref="UseLocalManagementServer"/>.
        /// </summary>
        Uri GetManagementServer(bool preferHttps);
    }
}
