namespace VideoOS.ServerConfigurator.CertificateConfigurator.UI
{
    /// <summary>
    /// How applying certificates ended.
    /// </summary>
    public enum ApplyStatus
    {
        TheOperationCompletedSuccessfully = 0,
    }
}
