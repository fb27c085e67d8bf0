using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using VideoOS.ServerConfigurator.Interfaces;
using VideoOS.Utilities.CommandLine;

namespace VideoOS.ServerConfigurator.MainApp
{
    /// <summary>
    /// Known command-line arguments for Server Configurator.
    /// </summary>
    public class ArgumentsInterpreter: IArgumentsInterpreter
    {
        // Used for arguments that don't have any specified values, like /register, /enable, /disable, and /help
        private const string EmptyArgumentValue = "true";

        // Arguments for the two modes. Arguments may have abbreviations, except for "listcertificategroups", which would cause confusion.
        private const string OptionHelp = "help";
        /// <summary>
        /// Alternative spelling of help, handled by the same case.
        /// </summary>
        private const string OptionHelpAlt = "?";
        private const string OptionListCertificateGroups = "listcertificategroups";
        private const string OptionEnableEncryption = "enableencryption";
        private const string OptionDisableEncryption = "disableencryption";
        private const string OptionCertificateGroup = "certificategroup";
        private const string OptionThumbprint = "thumbprint";

        // "register" takes no arguments, and the management server must already be registered for it to succeed.
        private const string OptionRegister = "register";
        /// <summary>
        /// Alias for managementserveraddress. Both set ManagementServerAddress, so when both are
        /// given, the one enumerated later wins.
        /// </summary>
        private const string OptionAuthAddress = "authaddress";
        private const string OptionManagementServerAddress = "managementserveraddress";
        private const string OptionOverrideLocalManagementServer = "overridelocalmanagementserver";

        // "showpage" and "showerror" requires UI, so they can not be used with "listcertificategroups", "enableencryption", "disableencryption", or "register".
        private const string OptionShowPage = "showpage";
        private const string OptionShowError = "showerror";
        private const string OptionQuiet = "quiet";
        private const string OptionAllowRetry = "allowretry";

        /// <summary>
        /// Returns true if any of the command-line options are not recognized by this application.
        /// </summary>
        public bool InvalidOptions { get; private set; } = false;
        /// <summary>
        /// Returns true if a specified option is not valid (for example a bare host name instead of [URI]).
        /// </summary>
        public bool InvalidOptionValue { get; set; } = false;
        /// <summary>
        /// Returns true if the command-line options indicate that the help should be shown.
        /// </summary>
        public bool ShowHelp { get; private set; } = false;
        /// <summary>
        /// Returns true if the command-line options indicate that the list of certificate groups should be shown.
        /// </summary>
        public bool ListGroups { get; private set; } = false;
        /// <summary>
        /// Returns true if the command-line options indicate that the components should be registered.
        /// </summary>
        public bool Register { get; private set; } = false;
        /// <summary>
        /// Returns the value specified for /managementserveraddress or option, unless the option had no value.
        /// </summary>
        public Uri ManagementServerAddress { get; private set; } = null;
        /// <summary>
        /// Returns the value specified for /overridelocalmanagementserver option
        /// Default is false
        /// </summary>
        public bool OverrideLocalManagementServer { get; private set; } = false;
        /// <summary>
        /// Returns the value specified for /thumbprint option, unless the option had no value.
        /// </summary>
        public string CertificateThumbprint { get; private set; } = null;
        /// <summary>
        /// Returns the value specified for /certificategroup option, unless the option had no value.
        /// </summary>
        public Guid CertificateGroup { get; private set; } = Guid.Empty;
        /// <summary>
        /// Returns the value specified for /showpage option, unless the option had no value, or if it was not a number.
        /// </summary>
        public int ShowPageIndex { get; private set; } = -1;
        /// <summary>
        /// Returns the value specified for /showerror option, unless the option had no value, or if it was not a number.
        /// </summary>
        public int ErrorMessageCode { get; private set; } 
        /// <summary>
        /// Returns true if the command-line options indicate that encryption should be disabled.
        /// </summary>
        public bool DisableEncrypt { get; private set; } = false;
        /// <summary>
        /// Returns true if the command-line options indicate that encryption should be enabled.
        /// </summary>
        public bool EnableEncrypt { get; private set; } = false;
        /// <summary>
        /// Returns true if the command-line options indicate that the operation should be done silently, wiuthout showing any UI feedback dialogs.
        /// </summary>
        public bool Quiet { get; private set; } = false;
        /// <summary>
        /// Returns true if the command-line options indicate that running the command should be retried, in case an instance of the app is already 
        /// running, possibly because a FirstTime Wizard was not completed, or some other reason. Provided to intervention from user is needed. 
        /// </summary>
        public bool AllowRetry { get; private set; } = false;
        /// <summary>
        /// Returns true if the command-line options indicate that user intervention is expected. Requires UI.
        /// </summary>
        public bool ShowWaitDialog => (!InvalidOptions && !InvalidOptionValue && !Quiet) && (Register || EnableEncrypt || DisableEncrypt);
        /// <summary>
        /// Returns true if the command-line options require a Console-window for feedback to the user. 
        /// </summary>
        public bool RunWithConsole => (OptionsRequireConsole || InvalidOptions || InvalidOptionValue);

        /// <summary>
        /// ShowPageIndex defaults to -1, and only a positive error code counts here. A negative
        /// code passed with /showerror does not make the UI required.
        /// </summary>
        private bool OptionsRequireUi => ShowPageIndex >= 0 || ErrorMessageCode > 0;
        /// <summary>
        /// Quiet and ShowHelp count as console options, so they also conflict with /showpage or
        /// /showerror in ValidateRelatedOptions.
        /// </summary>
        private bool OptionsRequireConsole => ShowHelp || ListGroups || EnableEncrypt || DisableEncrypt || Register || Quiet;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentsInterpreter"/> class.
        /// </summary>
        /// <param name="args">The command-line arguments.</param>
        /// <exception cref="System.ArgumentNullException">If the <paramref name="args"/> are null.</exception>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Use of lambda-logic for TryParseOption method")]
        public ArgumentsInterpreter(string[] args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // Keys are compared below with the option constants exactly as the parser returns
            // them. A key that matches none of them marks the options invalid.
            var arguments = new Arguments(args);
            foreach (var option in arguments)
            {
                switch (option.Key)
                {
                    case OptionCertificateGroup:
                        // A value that is not a GUID sets InvalidOptionValue and leaves
                        // Guid.Empty, the same as when no group is given.
                        CertificateGroup = TryParseOption(arguments, option.Key, (string val) => (Guid.TryParse(val, out var g), g));
                        break;
                    case OptionThumbprint:
                        // TryParseOption only calls this lambda for a non-empty value, so any
                        // non-empty string is taken as the thumbprint without further checks.
                        CertificateThumbprint = TryParseOption(arguments, option.Key, (string val) => (!string.IsNullOrEmpty(val), val));
                        break;
                    case OptionAuthAddress:
                    case OptionManagementServerAddress:
                        // Only an absolute URI is accepted. A bare host name fails Uri.TryCreate
                        // and sets InvalidOptionValue.
                        ManagementServerAddress = TryParseOption(arguments, option.Key, (string val) => (Uri.TryCreate(val, UriKind.Absolute, out var u), u));
                        break;
                    case OptionOverrideLocalManagementServer:
                        // Switch options accept only the value the parser gives to a bare switch.
                        // Any explicit value other than "true" marks the options invalid.
                        if (option.Value == EmptyArgumentValue) OverrideLocalManagementServer = true;
                        else InvalidOptions = true;
                        break;
                    case OptionShowError:
                        // Zero is rejected because it is the default, meaning no error. Negative
                        // codes are accepted.
                        ErrorMessageCode = TryParseOption(arguments, option.Key, (string val) => (int.TryParse(val, out var i) && i != 0, i));
                        break;
                    case OptionShowPage:
                        // Only 0 and 1 are valid, matching the two pages listed in the usage text.
                        ShowPageIndex = TryParseOption(arguments, option.Key, (string val) => (int.TryParse(val, out var i) && i >= 0 && i <= 1, i));
                        break;
                    case OptionListCertificateGroups:
                        if (option.Value == EmptyArgumentValue) ListGroups = true;
                        else InvalidOptions = true;
                        break;
                    case OptionRegister:
                        if (option.Value == EmptyArgumentValue) Register = true;
                        else InvalidOptions = true;
                        break;
                    case OptionEnableEncryption:
                        if (option.Value == EmptyArgumentValue) EnableEncrypt = true;
                        else InvalidOptions = true;
                        break;
                    case OptionDisableEncryption:
                        if (option.Value == EmptyArgumentValue) DisableEncrypt = true;
                        else InvalidOptions = true;
                        break;
                    case OptionHelp:
                    case OptionHelpAlt:
                        if (option.Value == EmptyArgumentValue) ShowHelp = true;
                        else InvalidOptions = true;
                        break;
                    case OptionQuiet:
                        if (option.Value == EmptyArgumentValue) Quiet = true;
                        else InvalidOptions = true;
                        break;
                    case OptionAllowRetry:
                        if (option.Value == EmptyArgumentValue) AllowRetry = true;
                        else InvalidOptions = true;
                        break;
                    // Any unrecognised key, including a misspelled option, sets InvalidOptions and
                    // therefore also makes RunWithConsole true.
                    default:
                        InvalidOptions = true;
                        break;
                }
            }

            // Cross-option checks run only after every option has been read, so their outcome does
            // not depend on option order. They can only set InvalidOptions, never clear it.
            ValidateRelatedOptions();
        }

	    /// <summary>
        /// Do checks between options to make sure only valid combinations are used.
        /// </summary>
        private void ValidateRelatedOptions()
        {
            // Counts how many of the four mutually exclusive actions were requested.
            var actions = new[] { ListGroups, EnableEncrypt, DisableEncrypt, Register }.Count(isSet => isSet);
            if (actions > 1) // Only one action can be done per invocation
            {
                InvalidOptions = true;
            }
            else if (OptionsRequireUi && OptionsRequireConsole) // /showpage, or /showerror can not be combined with an action
            {
                // Because OptionsRequireConsole includes help and quiet, /showpage or /showerror
                // combined with /help or /quiet is rejected as well.
                InvalidOptions = true;
            }
            else if (EnableEncrypt && string.IsNullOrEmpty(CertificateThumbprint)) // Enabling encryption requires thumbprint
            {
                // Disabling needs no thumbprint, and a certificate group is optional for both
                // actions.
                InvalidOptions = true;
            }
        }

        /// <summary>
        /// Reads the value through the arguments indexer. An empty value returns default(T) without
        /// flagging anything. A value rejected by tryParse sets InvalidOptionValue and also returns
        /// default(T). Callers assign the result, so the property is overwritten either way: with 0
        /// for int, not the -1 initializer of ShowPageIndex.
        /// </summary>
        private T TryParseOption<T>(Arguments arguments, string option, Func<string, (bool isValid, T val)> tryParse)
        {
            if (!string.IsNullOrEmpty(arguments[option]))
            {
                var (isValid, typedValue) = tryParse(arguments[option]);
                if (isValid)
                {
                    return typedValue;
                }

                InvalidOptionValue = true;
            }

            return default(T);
        }

        /// <summary>
        /// Writes the help text to the console. Each line is formatted with the invariant culture,
        /// so the output does not vary with the UI culture.
        /// </summary>
        public static void PrintUsage()
        {
            Console.WriteLine(FormattableString.Invariant($"Usage:"));
            // Uses the file name of the entry executable, so the usage text follows the actual
            // executable name.
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} [options]"));
            Console.WriteLine();
            Console.WriteLine(FormattableString.Invariant($"Options:"));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionHelp}                                   Shows this help."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionListCertificateGroups}                  Lists available certificate groups on this PC."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionEnableEncryption}                       Enables encryption for the chosen certificate group(s). Requires /{OptionThumbprint} option."));
            Console.WriteLine(FormattableString.Invariant($"                                           If /{OptionCertificateGroup} is not specified, this will apply to all groups."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionDisableEncryption}                      Disables encryption for the chosen certificate group(s)."));
            Console.WriteLine(FormattableString.Invariant($"                                           If /{OptionCertificateGroup} is not specified, this will apply to all groups."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionRegister}                               Registers all components with the authentication server (IDP)."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionCertificateGroup}=[guid]                Sets the certificate group. Must be used with the /{OptionEnableEncryption} or /{OptionDisableEncryption} options."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionThumbprint}=[string]                    Sets the certificate thumbprint. Must be used with the /{OptionEnableEncryption} option."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionManagementServerAddress}=[uri]          Sets the management server address. Can be used with the /{OptionRegister} or the /{OptionShowPage} option."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionOverrideLocalManagementServer}          Allows editing the management server address, when the management server is installed locally."));
            Console.WriteLine(FormattableString.Invariant($"                                           Can be used with the /{OptionManagementServerAddress} and /{OptionRegister} options."));
            // The page indexes listed here must stay in step with the 0 to 1 range checked for
            // /showpage.
            Console.WriteLine(FormattableString.Invariant($"  /{OptionShowPage}=[index]                       Launches the UI on the specified page index. 0=Encryption, 1=Registering servers"));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionShowError}=[errorcode]                  Launches the UI and shows the specified error. Should be used together with /{OptionShowPage}."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionQuiet}                                  Suppresses the wait dialog when run with /{OptionEnableEncryption}, /{OptionDisableEncryption}, or /{OptionRegister} options."));
            Console.WriteLine(FormattableString.Invariant($"  /{OptionAllowRetry}                             Allows the user to close an existing instance of the Server Configurator in order to complete the action specified on the commandline."));
            Console.WriteLine(FormattableString.Invariant($"                                           This option is relevant in combination with /{OptionEnableEncryption}, /{OptionDisableEncryption}, or /{OptionRegister} options."));
            Console.WriteLine(FormattableString.Invariant($"                                           Note when specifying this option, the Command may not complete untill a user has provided input"));


            Console.WriteLine();
            Console.WriteLine(FormattableString.Invariant($"Examples:"));
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionHelp}"));
            Console.WriteLine();
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionListCertificateGroups}"));
            Console.WriteLine();
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionEnableEncryption} /{OptionThumbprint}=[string]"));
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionEnableEncryption} /{OptionCertificateGroup}=[guid] /{OptionThumbprint}=[string]"));
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionDisableEncryption}"));
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionDisableEncryption} /{OptionCertificateGroup}=[guid]"));
            Console.WriteLine();
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionRegister}"));
            Console.WriteLine(FormattableString.Invariant($"  {Path.GetFileName(Assembly.GetEntryAssembly().Location)} /{OptionRegister} /{OptionManagementServerAddress}=[uri]"));
        }

    }
}
