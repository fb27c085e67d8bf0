// A small working replacement for the maker's VideoOS.Utilities.CommandLine library, which no package registry serves:
// only what the Server Configurator calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VideoOS.Utilities.CommandLine
{
    /// <summary>
    /// The command-line arguments as name/value pairs: <c>/name=value</c>, or <c>/name</c> with the value "true".
    /// </summary>
    public class Arguments : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the arguments; names are taken in lower case, without their leading '/' or '-'.
        /// </summary>
        public Arguments(string[] args)
        {
            foreach (var argument in args)
            {
                var nameAndValue = argument.TrimStart('/', '-').Split(new[] { '=' }, 2);
                _arguments[nameAndValue[0].ToLowerInvariant()] = nameAndValue.Length > 1 ? nameAndValue[1] : "true";
            }
        }

        /// <summary>
        /// Gets the value of the named argument; null when it was not given.
        /// </summary>
        public string this[string name] => _arguments.TryGetValue(name, out var value) ? value : null;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _arguments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
