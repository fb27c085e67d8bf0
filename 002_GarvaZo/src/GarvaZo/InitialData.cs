namespace VideoOS.Installer.Setup
{
    /// <summary>
    /// What the setup unpacks and what it starts afterwards.
    /// </summary>
    internal static class InitialData
    {
        /// <summary>
        /// The installation archive that lies beside the setup, if any. There is none: the archive embedded
        /// in the setup as <c>VideoOS.Installer.Setup.InitialData.EmbeddedZip</c> is used.
        /// </summary>
        internal static class ExternalZipSpecification
        {
            /// <summary>
            /// The archive's path, relative to the setup's folder; null when there is no external archive.
            /// </summary>
            internal const string ZipFileName = null;

            /// <summary>
            /// The base64 SHA-512 hash that the external archive must have.
            /// </summary>
            internal const string ZipFileHash = null;
        }

        /// <summary>
        /// The installer that the setup starts from the unpacked files.
        /// </summary>
        internal static class InstallerStartupSpecification
        {
            /// <summary>
            /// The installer's file name at the root of the archive.
            /// </summary>
            internal const string InstallerFileName = "ApiGatewayInstaller.exe";
        }
    }
}
