// Stand-in for the Command Line Parser Library 1.9 (namespace CommandLine), written from
// BugReporter's callers: the attributes which mark the fields and the help method of the options.
using System;

namespace CommandLine
{
    /// <summary>
    /// A string or int field set by --LongName=value, --LongName value or -ShortName value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; private set; }

        public string LongName { get; private set; }

        public bool Required { get; set; }

        public string HelpText { get; set; }
    }

    /// <summary>
    /// An IEnumerable&lt;string&gt; field whose value is split on Separator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OptionListAttribute : OptionAttribute
    {
        public OptionListAttribute(string shortName, string longName)
            : base(shortName, longName)
        {
            Separator = ':';
        }

        public char Separator { get; set; }
    }

    /// <summary>
    /// The field which gets the arguments that are no option, in an instance of ConcreteType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValueListAttribute : Attribute
    {
        public ValueListAttribute(Type concreteType)
        {
            ConcreteType = concreteType;
            MaximumElements = -1;
        }

        public Type ConcreteType { get; private set; }

        /// <summary>
        /// How many values are allowed; -1 for any number.
        /// </summary>
        public int MaximumElements { get; set; }
    }

    /// <summary>
    /// The method which returns the usage, written when the option asks for help.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : OptionAttribute
    {
        public HelpOptionAttribute(string shortName, string longName)
            : base(shortName, longName)
        {
        }
    }
}
