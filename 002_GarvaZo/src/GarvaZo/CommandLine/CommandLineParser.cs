/*
 * Fills an options object from command-line arguments by reflection, matching each argument
 * against the public fields that carry an option attribute and converting the text to the field's
 * type. ValidateFields builds the field-to-attribute map and rejects unsupported field types;
 * ParseArguments and GetOptionList both go through it. Parsing stops at the first argument it
 * cannot handle and returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VideoOS.Installer.CommandLine
{
    public class CommandLineParser : ICommandLineParser
    {
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ParseArguments(string[] args, object options)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            Dictionary<FieldInfo, OptionAttribute> fields = ValidateFields(options);
            HashSet<FieldInfo> setFields = new HashSet<FieldInfo>();

            // /name=value, -name=value or --name=value
            Regex regex = new Regex(@"^(/|--?)(?<name>[\w-]+)(=(?<value>.*))?$");

            foreach (string argument in args)
            {
                // For --logpath=C:\a=b the name group is logpath and the value group is C:\a=b,
                // because the name cannot hold '='. An argument that does not start with /, - or
                // -- does not match and fails the parse.
                Match m = regex.Match(argument);
                if (!m.Success)
                {
                    return false;
                }

                string name = m.Groups["name"].Value;
                // When there is no '=' part the value group is unmatched and Value is an empty
                // string, which the bool and string branches below rely on.
                string value = m.Groups["value"].Value;

                FieldInfo field = fields.Keys.FirstOrDefault(p => name.Equals(fields[p].ShortName, StringComparison.OrdinalIgnoreCase) || name.Equals(fields[p].LongName, StringComparison.OrdinalIgnoreCase));
                // An unknown name and a second occurrence of the same field both fail; HashSet.Add
                // returns false for the repeat.
                if (field == null || !setFields.Add(field))
                {
                    return false;
                }

                if (field.FieldType == typeof(bool) && string.IsNullOrEmpty(value))
                {
                    field.SetValue(options, true);
                }
                else if (field.FieldType == typeof(string))
                {
                    field.SetValue(options, value ?? string.Empty);
                }
                else if (field.FieldType == typeof(int))
                {
                    int intVal;
                    if (int.TryParse(value, out intVal))
                    {
                        field.SetValue(options, intVal);
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (field.FieldType == typeof(IList<string>) && !string.IsNullOrEmpty(value))
                {
                    var optionListAttribute = fields[field] as OptionListAttribute;
                    if (optionListAttribute != null)
                    {
                        // A separator between '[' and ']' belongs to the value, the brackets do not.
                        string separator = Regex.Escape(optionListAttribute.Separator.ToString());
                        field.SetValue(options, Regex.Split(value, separator + @"(?![^\[]*\])").Select(item => Regex.Replace(item, @"^\[(.*)\]$", "$1")).ToList());
                        continue;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public IEnumerable<OptionAttribute> GetOptionList(object options)
        {
            Dictionary<FieldInfo, OptionAttribute> fields = ValidateFields(options);

            return fields.Values;
        }

        private static Dictionary<FieldInfo, OptionAttribute> ValidateFields(object options)
        {
            Dictionary<FieldInfo, OptionAttribute> fields = options
                .GetType()
                .GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(prop => Attribute.IsDefined(prop, typeof(OptionAttribute)))
                .ToDictionary(prop => prop, prop => (OptionAttribute)Attribute.GetCustomAttribute(prop, typeof(OptionAttribute)));

            foreach (KeyValuePair<FieldInfo, OptionAttribute> field in fields)
            {
                // The check covers the whole object, so one field of an unsupported type stops
                // every parse and listing, even if that option is never used.
                if (field.Key.FieldType != typeof(bool) && field.Key.FieldType != typeof(string) && field.Key.FieldType != typeof(int) && field.Key.FieldType != typeof(IList<string>))
                {
                    throw new NotSupportedException("Type '" + field.Key.FieldType.Name + "' not supported for field '" + field.Key.Name + "'.");
                }

                if (field.Key.FieldType == typeof(IList<string>) && !(field.Value is OptionListAttribute))
                {
                    // wrong attribute is set..
                    throw new NotSupportedException("Type '" + field.Key.FieldType.Name + "' not supported for field '" + field.Key.Name + "'.");
                }
            }

            return fields;
        }
    }
}
