// Stand-in for the Command Line Parser Library 1.9 (namespace CommandLine.Text), written from
// BugReporter's callers: the usage which lists the options.
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class CopyrightInfo
    {
        private readonly string author;
        private readonly int year;

        public CopyrightInfo(string author, int year)
        {
            this.author = author;
            this.year = year;
        }

        public override string ToString()
        {
            return string.Format("Copyright (C) {0} {1}", year, author);
        }
    }

    public class HelpText
    {
        private readonly string heading;
        private readonly StringBuilder options = new StringBuilder();

        public HelpText(string heading)
        {
            this.heading = heading;
        }

        public CopyrightInfo Copyright { get; set; }

        /// <summary>
        /// Adds a line for each option of options: its names, "Required." where it is, and its help text.
        /// </summary>
        public void AddOptions(object options)
        {
            var members = options.GetType().GetFields().Cast<MemberInfo>().Concat(options.GetType().GetMethods());
            foreach (OptionAttribute option in members.SelectMany(m => m.GetCustomAttributes(typeof(OptionAttribute), false)))
            {
                string names = string.Join(", ", new[] { option.ShortName != null ? "-" + option.ShortName : null, "--" + option.LongName }.Where(n => n != null));
                this.options.AppendLine(string.Format("  {0,-20} {1}{2}", names, option.Required ? "Required. " : string.Empty, option.HelpText));
            }
        }

        public override string ToString()
        {
            return string.Format("{0}\n{1}\n\n{2}", heading, Copyright, options);
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
