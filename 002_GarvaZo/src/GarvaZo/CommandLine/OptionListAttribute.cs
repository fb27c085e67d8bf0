using System;

namespace VideoOS.Installer.CommandLine
{
    /// <summary>
    /// This provides support for defining list arguments whose values are divided by a separator character.
    /// Only LongName is compulsory.
    /// An example of usage is &lt;This command&gt; -v &lt;Servername&gt; -l &lt;Install directory&gt;
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class OptionListAttribute : OptionAttribute
    {
        /// <summary>
        /// Create an Option attribute to parse related options for parsing commandline.
        /// </summary>
        /// <param name="shortName">The short name of the option e.g. -v</param>
        /// <param name="longName">The long name of the option e.g. --verbose</param>
        /// <param name="shortExample">The short example of the option may make sense to users with various formats e.g. /V or --v</param>
        /// <param name="separator">The separator character to use.</param>
        /// <exception cref="ArgumentNullException">longName cannot be null</exception>
        public OptionListAttribute(string shortName, string longName, string shortExample, char separator)
             : base(shortName, longName, shortExample)
        {
            // The base constructor has already rejected a null longName. Separator itself is not
            // checked, so any char is accepted, even one that can occur inside the values.
            Separator = separator;
        }

        /// <summary>
        /// Generic seperator used between input data when it's by itself.
        /// </summary>
        public char Separator { get; }
    }
}
