// Stand-in for the Command Line Parser Library 1.9 (namespace CommandLine), written from
// BugReporter's callers: it sets the marked fields of the options from the arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    public class CommandLineParser
    {
        /// <summary>
        /// Sets the options from args. It returns false and writes the usage to helpWriter
        /// when help is asked or the arguments are wrong, with a line which says what is wrong.
        /// </summary>
        public bool ParseArguments(string[] args, object options, TextWriter helpWriter)
        {
            string error = Parse(args, options);
            if (error == null)
                return true;

            if (error.Length > 0)
                helpWriter.WriteLine(error);

            MethodInfo usage = options.GetType().GetMethods().FirstOrDefault(m => m.IsDefined(typeof(HelpOptionAttribute), false));
            if (usage != null)
                helpWriter.Write(usage.Invoke(options, null));

            return false;
        }

        /// <summary>
        /// It returns null when the arguments are set, an empty string when help is asked, else the error.
        /// </summary>
        private static string Parse(string[] args, object options)
        {
            Type type = options.GetType();
            var fields = type.GetFields().Where(f => f.IsDefined(typeof(OptionAttribute), false)).ToList();
            var help = type.GetMethods().SelectMany(m => m.GetCustomAttributes(typeof(HelpOptionAttribute), false)).Cast<HelpOptionAttribute>().FirstOrDefault();
            var set = new List<FieldInfo>();

            FieldInfo valueField = type.GetFields().FirstOrDefault(f => f.IsDefined(typeof(ValueListAttribute), false));
            ValueListAttribute valueList = valueField != null ? valueField.GetCustomAttribute<ValueListAttribute>() : null;
            IList values = valueField != null ? (IList)Activator.CreateInstance(valueList.ConcreteType) : null;
            if (valueField != null)
                valueField.SetValue(options, values);

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (!arg.StartsWith("-") || arg.Length == 1)
                {
                    if (values == null || values.Count == valueList.MaximumElements)
                        return string.Format("Too many values: '{0}'.", arg);
                    values.Add(arg);
                    continue;
                }

                bool isLong = arg.StartsWith("--");
                string name = arg.Substring(isLong ? 2 : 1);
                string value = null;
                int equals = name.IndexOf('=');
                if (equals >= 0)
                {
                    value = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }

                if (help != null && name == (isLong ? help.LongName : help.ShortName))
                    return string.Empty;

                FieldInfo field = fields.FirstOrDefault(f => name == (isLong ? f.GetCustomAttribute<OptionAttribute>().LongName : f.GetCustomAttribute<OptionAttribute>().ShortName));
                if (field == null)
                    return string.Format("Unknown option: '{0}'.", arg);

                if (value == null)
                {
                    if (i + 1 == args.Length)
                        return string.Format("Option '{0}' has no value.", arg);
                    value = args[++i];
                }

                var list = field.GetCustomAttribute<OptionAttribute>() as OptionListAttribute;
                int number;
                if (list != null)
                    field.SetValue(options, new List<string>(value.Split(list.Separator)));
                else if (field.FieldType != typeof(int))
                    field.SetValue(options, value);
                else if (int.TryParse(value, out number))
                    field.SetValue(options, number);
                else
                    return string.Format("Option '{0}' needs a number: '{1}'.", arg, value);

                set.Add(field);
            }

            FieldInfo missing = fields.FirstOrDefault(f => f.GetCustomAttribute<OptionAttribute>().Required && !set.Contains(f));
            if (missing != null)
                return string.Format("Required option '--{0}' is missing.", missing.GetCustomAttribute<OptionAttribute>().LongName);

            return null;
        }
    }
}
