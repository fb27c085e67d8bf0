/*
 * Converts installer arguments into an InstallerOptions object, or returns null when the parser
 * rejects them.
 */
using System.Text.RegularExpressions;
using VideoOS.Installer.CommandLine;

namespace VideoOS.Installer.Setup
{
    internal static class CommandLineInterpreter
    {
        internal static InstallerOptions GetOptions(string[] args)
        {
            var options = new InstallerOptions();
            ICommandLineParser parser = new CommandLineParser();
            // Works on a copy so the caller's array keeps its values.
            var parseArgs = (string[])args.Clone();
            for (var i = 0; i < parseArgs.Length; i++)
            {
                // An argument not starting with a dash gets a "--" prefix, so "quiet" becomes
                // "--quiet", while "-q" and an empty string stay unchanged.
                parseArgs[i] = Regex.Replace(parseArgs[i], @"^([^-].*)", "--${1}");
                parseArgs[i] = parseArgs[i].Replace("\"", "");
            }

            if (!parser.ParseArguments(parseArgs, options))
            {
                return null;
            }
            return options;
        }
    }
}
