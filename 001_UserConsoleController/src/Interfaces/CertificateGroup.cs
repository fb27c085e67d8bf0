using System;
using System.Collections.Generic;

namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// The endpoints on this PC that share a certificate, and whether they are encrypted with it.
    /// </summary>
    public class CertificateGroup
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the key of the group's title, given by its <see cref="Presenter"/>.
        /// </summary>
        public string TitleKey { get; set; }

        public ImplementationDefinition Presenter { get; set; }

        public string Thumbprint { get; set; }

        public bool UseEncryption { get; set; }

        public IList<Endpoint> Endpoints { get; set; } = new List<Endpoint>();
    }
}
