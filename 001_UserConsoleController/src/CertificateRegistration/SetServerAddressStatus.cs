namespace VideoOS.ServerConfigurator.CertificateRegistration
{
    /// <summary>
    /// Why the management server address could not be set; the values are the numeric results.
    /// </summary>
    public enum SetServerAddressStatus
    {
        AccessDeniedNeedToRunWizard = 3,
    }
}
