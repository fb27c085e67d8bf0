using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// A certificate group on the encryption page: its title, its encryption and its certificate.
    /// </summary>
    public class CertificateGroupViewModel
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public bool UseEncryption { get; set; }

        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the certificates of this PC that the group can use.
        /// </summary>
        public IList<X509Certificate2> Certificates { get; set; }
    }
}
