namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// The part of the application that a status message comes from, as the log tells it.
    /// </summary>
    public enum MessageSource
    {
        UI,
        Registration,
    }
}
