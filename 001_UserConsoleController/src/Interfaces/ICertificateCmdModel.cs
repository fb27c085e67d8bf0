using System;
using VideoOS.ServerConfigurator.CertificateRegistration;

namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// Changes the certificates, the encryption and the registration of the servers installed on this PC.
    /// </summary>
    public interface ICertificateCmdModel
    {
        /// <summary>
        /// Sets the certificate of a group; null removes it.
        /// </summary>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">The group is not installed on this PC.</exception>
        /// <exception cref="InvalidOperationException">No certificate has the thumbprint.</exception>
        void SetCertificate(string thumbprint, Guid groupId);

        void SetUseEncryption(bool useEncryption, Guid groupId);

        void SetManagementServer(Uri managementServerAddress);

        /// <summary>
        /// Sets whether the local management server is reached by https.
        /// </summary>
        void SetPreferredSecureState(bool preferHttps);

        /// <summary>
        /// Applies the certificates of all groups, and registers all endpoints again with their new addresses.
        /// </summary>
        RegistrationResult ApplyCertificatesAndRegisterAllEndpointsInstalled(IProgress<string> progress);

        /// <summary>
        /// Applies the certificate of one group, and registers its endpoints again with their new addresses.
        /// </summary>
        RegistrationResult ApplyCertificatesAndRegisterAllEndpointsRelatedToGroup(Guid groupId, IProgress<string> progress);

        /// <summary>
        /// Registers all endpoints installed on this PC with the management server.
        /// </summary>
        RegistrationResult RegisterAllEndpointsInstalled(IProgress<string> progress);
    }
}
