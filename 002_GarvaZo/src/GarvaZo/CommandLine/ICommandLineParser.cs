using System.Collections.Generic;

namespace VideoOS.Installer.CommandLine
{
    /// <summary>
    /// Generic Command Line parser interface.
    /// </summary>
    public interface ICommandLineParser
    {
        /// <summary>
        /// Reads the command line parameters from the supplied arguments.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <param name="options">The options class to parse the arguments into.</param>
        /// <returns>Returns true if the options were able to be parsed.</returns>
        bool ParseArguments(string[] args, object options);

        /// <summary>
        /// Gets options for command-line to set.
        /// </summary>
        /// <param name="options">The options class.</param>
        /// <returns>List of options with short and long description.</returns>
        IEnumerable<OptionAttribute> GetOptionList(object options);
    }
}
