using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace VideoOS.ServerConfigurator.CertificateUtilities
{
    /// <summary>
    /// The certificates of this PC: the personal store of the local machine.
    /// </summary>
    public class CertificateProvider
    {
        /// <summary>
        /// Gets the certificate with the thumbprint; null when there is none.
        /// </summary>
        public X509Certificate2 GetCertificate(string thumbprint)
        {
            return GetCertificates().FirstOrDefault(c => string.Equals(c.Thumbprint, thumbprint, System.StringComparison.OrdinalIgnoreCase));
        }

        public IList<X509Certificate2> GetCertificates()
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().ToList();
            }
            finally
            {
                store.Close();
            }
        }
    }
}
