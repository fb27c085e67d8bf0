using System;
using System.Diagnostics.CodeAnalysis;

namespace VideoOS.Installer.CommandLine
{
    /// <summary>
    /// This provides support for defining single arguments in a more robust format, using a short or a long reference option.
    /// Only LongName is compulsory.
    /// An example of usage is &lt;This command&gt; -v &lt;Servername&gt; -l &lt;Install directory&gt;
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    [SuppressMessage("Microsoft.Performance", "CA1813:Seal 'OptionAttribute', if possible", Justification = "Intentionally inherited.")]
    public class OptionAttribute : Attribute
    {
        /// <summary>
        /// Create an Option attribute to parse related options for parsing commandline.
        /// </summary>
        /// <param name="shortName">The short name of the option e.g. -v</param>
        /// <param name="longName">The long name of the option e.g. --verbose</param>
        /// <param name="shortExample">The short example of the option may make sense to users with various formats e.g. /V or --v</param>
        /// <exception cref="ArgumentNullException">longName cannot be null</exception>
        /// <remarks>
        /// You should flag all Option fields with the OptionAttribute like this:
        /// 
        /// [Option("v", "verbose", "-v", HelpText="Produce verbose messages.")]
        /// public bool Verbose;
        /// </remarks>
        public OptionAttribute(string shortName, string longName, string shortExample)
        {
            // ShortName is stored unchecked and may be null or empty, since only LongName is
            // required.
            ShortName = shortName;
            // The throw expression rejects a null longName. Attribute constructors run when the
            // attribute is read through reflection, so the error shows up at that point, not at
            // compile time.
            LongName = longName ?? throw new ArgumentNullException(nameof(longName));
            // ShortExample is display text only and may be null.
            ShortExample = shortExample;
        }

        /// <summary>
        /// The Short name of an argument e.g. -v often it is just a single character representing the first letter of a longer word to make it quick to use in scripts.
        /// </summary>
        public string ShortName { get; }

        /// <summary>
        /// An example usage of a command verion in a prefered user centric style may include special characters like -_ these may need to be ecaped with powershell like ^-
        /// </summary>
        public string ShortExample { get; }

        /// <summary>
        /// A longer version of the option such as -version
        /// </summary>
        public string LongName { get; }

        /// <summary>
        /// Generally constant text used to provide guidance on useage.
        /// </summary>
        public string HelpText { get; set; }
    }
}
