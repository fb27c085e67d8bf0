namespace VideoOS.ServerConfigurator.CertificateRegistration
{
    /// <summary>
    /// How a registration with the management server ended; the values are the numeric results.
    /// </summary>
    public enum RegisterClientStatus
    {
        RegistrationSucceeded = 0,
        ManagementServerNotAvailable = 1,
        RegistrationRejected = 2,
    }
}
