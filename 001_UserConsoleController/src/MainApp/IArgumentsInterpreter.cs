using System;

namespace VideoOS.ServerConfigurator.MainApp
{
    /// <summary>
    /// Parsed command-line state used by startup and CommandLineRunner. Missing arguments show up
    /// as null, false or Guid.Empty, so callers test those values. InvalidOptionValue is writable
    /// because startup sets it to true when loading configuration fails. CommandLineRunner then
    /// returns InvalidArgumentValue (-3) ahead of any other check. ShowPageIndex below one means no
    /// page was requested.
    /// </summary>
    public interface IArgumentsInterpreter
    {
        /// <summary>
        /// Gets the Management server address. Null when argument is missing.
        /// </summary>
        Uri ManagementServerAddress { get; }

        /// <summary>
        /// Gets the OverrideLocalManagementServer switch. False when argument is missing.
        /// </summary>
        bool OverrideLocalManagementServer { get; }

        /// <summary>
        /// Gets the Certificate thumbprint. Null when argument is missing.
        /// </summary>
        string CertificateThumbprint { get; }

        /// <summary>
        /// Gets the CertificateGroupId. Empty when argument is missing.
        /// </summary>
        Guid CertificateGroup { get; }

        /// <summary>
        /// Flag from the argument interpreter that the option to disable encryption was used.
        /// </summary>
        bool DisableEncrypt { get; }

        /// <summary>
        /// Flag from the argument interpreter that an invalid argument was used.
        /// </summary>
        bool InvalidOptions { get; }

        /// <summary>
        /// Flag from the argument interpreter that an option to enable encription was used.
        /// </summary>
        bool EnableEncrypt { get; }


        /// <summary>
        /// Flag from the argument interpreter that the configurator should run with the command line arguments.
        /// </summary>
        bool RunWithConsole { get; }

        /// <summary>
        /// Flag from the argument interpreter that the configurator should show the certificate groups on this computer.
        /// </summary>
        bool ListGroups { get; }

        /// <summary>
        /// Flag from the argument interpreter that the configurator should perform registration.
        /// </summary>
        bool Register { get; }

        /// <summary>
        /// Value which will be initialized when invalid argument value is detected.
        /// </summary>
        /// <remarks>Setting this property to false will not mark as failed argument.</remarks>
        bool InvalidOptionValue { get; set; }

        /// <summary>
        /// Gets the error message code.
        /// </summary>
        int ErrorMessageCode { get; }

        /// <summary>
        /// Flag from the argument interpreter that the configurator should show help about configurator.
        /// </summary>
        bool ShowHelp { get; }

        /// <summary>
        /// Gets the show page index.
        /// </summary>
        /// <remarks>Value lower then one indicates that no attempt existed to initialize show page.</remarks>
        int ShowPageIndex { get; }

        /// <summary>
        /// Instructs the application to show the wait dialog while waiting for the background task
        /// </summary>
        bool ShowWaitDialog { get; }
    }
}
