/*
 * Checks how the command line fills CmdOptions: a full line of options, wrong arguments and help
 * requests, a round trip of each protocol through CmdOptions.ToString and back, and the
 * NotSupportedException of types without a sender. Parse is also used by ReportSenderTests to
 * build the options it sends, so it must refuse what the application would refuse.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace WELNEVEL.NAVIS.BugReporter.Tests
{
    public class CmdOptionsTests
    {
        /// <summary>
        /// Parses args into a new CmdOptions as BugReporter.Main does.
        /// </summary>
        internal static CmdOptions Parse(params string[] args)
        {
            var options = new CmdOptions();
            var writer = new StringWriter();
            // The writer's text is the assertion message, so a failed parse shows the parser's
            // error line and usage.
            Assert.True(new CommandLine.CommandLineParser().ParseArguments(args, options, writer), writer.ToString());
            return options;
        }

        [Fact]
        public void ParsesAWholeCommandLine()
        {
            // The test expects --include to split on ';' into two paths, --recipients to split on
            // ',', and the last argument, which has no dash, to go to Items.
            CmdOptions options = Parse("--process-name=Navis", "--process-id", "42", "--app-name=NAVIS Viewer",
                "--include=navis.log;logs", "--exclude=logs/old.log", "--type=email", "--host=smtp.example.com", "--port=25",
                "--from=navis@example.com", "--recipients=a@example.com,b@example.com", "--subject=Crash", "dump.dmp");

            Assert.Equal("Navis", options.ProcessName);
            Assert.Equal(42, options.ProcessId);
            Assert.Equal("NAVIS Viewer", options.ApplicationName);
            Assert.Equal(new[] { "navis.log", "logs" }, options.IncludePaths);
            Assert.Equal(new[] { "logs/old.log" }, options.ExcludePaths);
            Assert.Equal(new[] { "dump.dmp" }, options.Items);
            var email = Assert.IsType<EmailParams>(options.Protocol);
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, email.Emails);
            // Port stays the text "25" here; ReportSender.SendEmail turns it into a number with
            // int.Parse only when it sends.
            Assert.Equal(new object[] { "smtp.example.com", "25", "navis@example.com", "Crash" }, new object[] { email.Server, email.Port, email.From, email.Subject });
        }

        /// <summary>
        /// The first value of each case must appear in the first output line: the missing required
        /// option, the bad number, the unknown option, or two.dmp, since a second value is refused.
        /// Help writes no error line, so its case expects the empty string, which every line
        /// contains.
        /// </summary>
        [Theory]
        [InlineData("process-name", "--process-id=1", "--type=Email")]
        [InlineData("abc", "--process-name=Navis", "--process-id=abc", "--type=Email")]
        [InlineData("--bogus", "--process-name=Navis", "--process-id=1", "--type=Email", "--bogus=1")]
        [InlineData("two.dmp", "--process-name=Navis", "--process-id=1", "--type=Email", "one.dmp", "two.dmp")]
        [InlineData("", "--process-name=Navis", "--help")]
        [InlineData("", "-?")]
        public void RefusesWrongArgumentsAndHelpWithTheUsage(string error, params string[] args)
        {
            var writer = new StringWriter();

            Assert.False(new CommandLine.CommandLineParser().ParseArguments(args, new CmdOptions(), writer));

            string output = writer.ToString();
            Assert.Contains(error, output.Split('\n')[0]);
            // The usage must follow both an error and a help request, so both lines are matched in
            // every case.
            Assert.Matches(@"--process-name +Required\. Process name\.", output);
            Assert.Matches(@"-\?, --help +Display this help screen\.", output);
        }

        [Fact]
        public void BuildsTheCommandLineOfEachProtocol()
        {
            var protocols = new IProtocol[]
            {
                new EmailClientParams(new[] { "a@example.com", "b@example.com" }, "Crash report"),
                new EmailParams("smtp.example.com", "587", "navis@example.com", new[] { "a@example.com" }, "Crash")
                    { AccountName = "navis", AccountPasswd = "secret" },
                new RedmineRestParams("http://redmine.example.com", "navis", "1", "navis", "secret", "Crash", "Windows 10", "1.2.3", "L-42")
                    { Description = "It crashed at start." },
            };

            foreach (IProtocol protocol in protocols)
            {
                var options = new CmdOptions { ProcessName = "Navis", ProcessId = 7, Protocol = protocol };

                // Split as Windows splits a command line: on blanks outside quotes, without the quotes.
                var args = Regex.Matches(options.ToString(), "(?:\"[^\"]*\"|[^\\s\"])+").Select(m => m.Value.Replace("\"", string.Empty));
                // The pattern takes runs of quoted chunks or characters that are neither blank nor
                // quote, so --subject="Crash report" stays one argument and becomes
                // --subject=Crash report.
                IProtocol parsed = Parse(args.ToArray()).Protocol;

                Assert.IsType(protocol.GetType(), parsed);
                // Comparing the values field by field catches any field that ToString leaves out
                // or that parsing drops. xUnit compares the nested arrays, such as Emails, element
                // by element.
                Assert.Equal(Fields(protocol), Fields(parsed));
            }
        }

        [Theory]
        [InlineData("http")]
        [InlineData("carrier-pigeon")]
        public void ProtocolOfHttpOrAnUnknownTypeIsNotSupported(string type)
        {
            // The parser accepts any text for --type; the exception comes only when Protocol is
            // read.
            CmdOptions options = Parse("--process-name=Navis", "--process-id=1", "--type=" + type);

            Assert.Throws<NotSupportedException>(() => options.Protocol);
        }

        private static object[] Fields(IProtocol protocol)
        {
            // GetFields returns public fields only, in declaration order, so properties of a
            // protocol are not compared.
            return protocol.GetType().GetFields().Select(f => f.GetValue(protocol)).ToArray();
        }
    }
}
