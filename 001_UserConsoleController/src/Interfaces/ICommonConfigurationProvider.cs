/*
 * Declares how this PC's certificate, client registration and application settings configuration
 * gets persisted, with one overload per query model; the argument's compile-time type picks the
 * overload.
 */
namespace VideoOS.ServerConfigurator.Interfaces
{
    /// <summary>
    /// Writes the configuration of this PC.
    /// </summary>
    public interface ICommonConfigurationProvider
    {
        void PersistCertificateConfiguration(IServerCertificateQueryModel certificateQueryModel);

        void PersistCertificateConfiguration(IClientRegistrationQueryModel registrationQueryModel);

        void PersistCertificateConfiguration(IApplicationSettingsQueryModel applicationSettingsQueryModel);
    }
}
