/*
 * Sends real reports through each supported protocol and then reads back what arrived: the message
 * file in the maildir, the log line of the mail client, and the issue from Redmine's REST API.
 * Each test builds its options with CmdOptionsTests.Parse, sets Description as the window does,
 * and calls ReportSender.Send. The ports, folders and URL come from environment variables.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WELNEVEL.NAVIS.BugReporter.Tests
{
    /// <summary>
    /// Sends as the window sends: the command line parsed into CmdOptions, the description set, then ReportSender.Send.
    /// tests/run starts the SMTP server (SMTP_PORT, MAILDIR) and puts the mail client stand-in first on PATH (MAIL_CLIENT_LOG),
    /// and Redmine (REDMINE_URL) with the project bugreporter.
    /// </summary>
    public class ReportSenderTests
    {
        [Fact]
        public void SendsAnEmailWithTheIncludedFilesZipped()
        {
            // Each file holds its own relative path as text, so the files have different contents.
            string folder = Directory.CreateTempSubdirectory().FullName;
            string logs = Path.Combine(folder, "logs");
            Directory.CreateDirectory(Path.Combine(logs, "old"));
            foreach (string file in new[] { "logs/navis.log", "logs/old/navis.1.log", "logs/secret.txt", "navis.ini" })
                File.WriteAllText(Path.Combine(folder, file), file);

            // The logs folder and the single file navis.ini are included, and logs/secret.txt is
            // excluded by its exact path.
            CmdOptions options = CmdOptionsTests.Parse("--process-name=Navis", "--process-id=1", "--type=Email", "--host=127.0.0.1",
                "--port=" + Environment.GetEnvironmentVariable("SMTP_PORT"), "--from=navis@example.com", "--recipients=a@example.com,b@example.com",
                "--subject=NAVIS crashed", string.Format("--include={0};{1}", logs, Path.Combine(folder, "navis.ini")),
                "--exclude=" + Path.Combine(logs, "secret.txt"));
            options.Description = "It crashed when saving.";
            ReportSender.Send(options);

            // Assert.Single needs exactly one message in the maildir's new folder. Line ends are
            // made "\n" so that the header checks below match.
            string message = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("MAILDIR"), "new")))).Replace("\r\n", "\n");
            // The test expects the server to record the envelope sender and recipients as these
            // header lines.
            Assert.Contains("X-MailFrom: navis@example.com\n", message);
            Assert.Contains("X-RcptTo: a@example.com, b@example.com\n", message);
            Assert.Contains("\nSubject: NAVIS crashed\n", message);
            Assert.Contains("It crashed when saving.", message);

            string attachment = message.Substring(message.IndexOf("Content-Disposition: attachment"));
            // The part's body starts at the first blank line after its header and ends at the next
            // boundary line, which starts with "--". Convert.FromBase64String skips the line
            // breaks and leading blank lines it then holds.
            attachment = attachment.Substring(attachment.IndexOf("\n\n")).Split("\n--")[0];
            using (var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(attachment))))
            {
                // Entry names are cut after each include's parent folder. The logs folder gives
                // logs/navis.log and logs/old/navis.1.log, and navis.ini gives navis.ini.
                // secret.txt equals an exclude, so it is dropped. The names are sorted because
                // their order follows the directory listing.
                Assert.Equal(new[] { "logs/navis.log", "logs/old/navis.1.log", "navis.ini" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
        }

        [Fact]
        public void OpensTheMailClientWithAMailtoLink()
        {
            string log = Environment.GetEnvironmentVariable("MAIL_CLIENT_LOG");
            // Deleting the log first means the wait below sees only the link that this test opens.
            File.Delete(log);

            CmdOptions options = CmdOptionsTests.Parse("--process-name=Navis", "--process-id=1", "--type=EmailClient",
                "--recipients=a@example.com,b@example.com", "--subject=NAVIS crashed & closed");
            options.Description = "It crashed when saving.";
            ReportSender.Send(options);

            // Process.Start returns without waiting for the client, so the test polls up to 100
            // times 100 ms, ten seconds.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            // "&" becomes %26 so that it cannot end the subject, and spaces become %20. The
            // recipients are joined with ',' and left unescaped. Nothing is included, so the body
            // is the description alone.
            Assert.Equal("mailto:a@example.com,b@example.com?subject=NAVIS%20crashed%20%26%20closed&body=It%20crashed%20when%20saving.\n", File.ReadAllText(log));
        }

        [Fact]
        public void CreatesARedmineIssueWithTheZip()
        {
            string url = Environment.GetEnvironmentVariable("REDMINE_URL");
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "navis.log");
            File.WriteAllText(file, "log");
            // The GUID makes the subject unique, so the issue can be picked out from earlier runs.
            string subject = "NAVIS crashed " + Guid.NewGuid();

            CmdOptions options = CmdOptionsTests.Parse("--process-name=Navis", "--process-id=1", "--type=RedmineRest", "--url=" + url,
                "--projectid=bugreporter", "--trackerid=2", "--name=admin", "--passwd=admin", "--subject=" + subject,
                "--appversion=1.2.3", "--osversion=Windows 10", "--licenceid=L-42", "--include=" + file);
            options.Description = "It crashed when saving.";
            ReportSender.Send(options);

            // The test reads back with the same admin account that Send used for its basic
            // authentication.
            using (var client = new WebClient { Credentials = new NetworkCredential("admin", "admin") })
            {
                // Only the newest 100 issues of the project are searched, and exactly one of them
                // must have this subject.
                var issues = JObject.Parse(client.DownloadString(url + "/issues.json?project_id=bugreporter&sort=id:desc&limit=100"))["issues"];
                int id = (int)issues.Single(i => (string)i["subject"] == subject)["id"];
                var issue = JObject.Parse(client.DownloadString(string.Format("{0}/issues/{1}.json?include=attachments", url, id)))["issue"];

                Assert.Equal(2, (int)issue["tracker"]["id"]);
                // Each non-null version or licence value adds a "\nName: value" line after the
                // description, in this order.
                Assert.Equal("It crashed when saving.\nApplication version: 1.2.3\nOS version: Windows 10\nLicence id: L-42",
                    ((string)issue["description"]).Replace("\r\n", "\n"));
                var attachment = Assert.Single(issue["attachments"]);
                Assert.Equal("application/zip", (string)attachment["content_type"]);
                // Send leaves the zip in the temp folder under the name it uploaded, so the size
                // Redmine reports must equal that file's size.
                Assert.Equal(new FileInfo(Path.Combine(Path.GetTempPath(), (string)attachment["filename"])).Length, (long)attachment["filesize"]);
            }
        }
    }
}
