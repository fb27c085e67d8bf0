using System.Collections.Generic;

namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// The certificate groups of the servers installed on this PC.
    /// </summary>
    public interface IServerCertificateQueryModel
    {
        IEnumerable<CertificateGroup> CertificateGroups { get; }
    }
}
