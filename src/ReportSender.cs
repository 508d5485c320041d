using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// Sends the report through the protocol of the command line.
    /// </summary>
    static class ReportSender
    {
        /// <summary>
        /// Sends the description of options through options.Protocol, with the files of --include less --exclude in one zip.
        /// options.Protocol throws NotSupportedException for a type without a sender here (Http), so the switch has no other case.
        /// </summary>
        public static void Send(CmdOptions options)
        {
            // Read before the zip is made, so an unsupported type throws before anything is
            // written to the temp folder.
            IProtocol protocol = options.Protocol;
            string attachment = CreateAttachment(options);

            switch (protocol.ProtocolType)
            {
                case ProtocolTypes.Email:           SendEmail((EmailParams)protocol, options.Description, attachment); break;
                case ProtocolTypes.EmailClient:     OpenEmailClient((EmailClientParams)protocol, options.Description, attachment); break;
                case ProtocolTypes.RedmineRest:     CreateRedmineIssue((RedmineRestParams)protocol, attachment); break;
            }
        }

        /// <summary>
        /// It zips each included file, or each file of an included folder, which is not or lies not under an excluded path.
        /// It returns the path of the zip in the temp folder, or null when nothing is included.
        /// </summary>
        private static string CreateAttachment(CmdOptions options)
        {
            // A null or empty include list gives no zip, and senders then attach nothing.
            if (options.IncludePaths == null || !options.IncludePaths.Any())
                return null;

            // Full paths without a trailing separator, so "logs\" and "logs" both become e.g.
            // C:\work\logs, compared against full file paths. Relative paths resolve against the
            // current directory.
            var excludes = (options.ExcludePaths ?? Enumerable.Empty<string>()).Select(e => Path.GetFullPath(e).TrimEnd(Path.DirectorySeparatorChar)).ToList();
            // The Guid keeps the zips of several reports apart. The zip is never deleted here; the
            // EmailClient body names its path, so it must outlive Send.
            string path = Path.Combine(Path.GetTempPath(), string.Format("{0}-{1:N}.zip", options.ProcessName, Guid.NewGuid()));

            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string include in options.IncludePaths.Select(i => Path.GetFullPath(i).TrimEnd(Path.DirectorySeparatorChar)))
                {
                    // Entry names start below the include's parent, so they keep its own name:
                    // C:\a\logs gives "logs/old/x.log", and C:\a\navis.ini gives "navis.ini".
                    string parent = Path.GetDirectoryName(include);
                    // A path that is no folder is taken as a file, so CreateEntryFromFile throws
                    // if it does not exist.
                    var files = Directory.Exists(include) ? Directory.GetFiles(include, "*", SearchOption.AllDirectories) : new[] { include };

                    // An exclude matches the path itself or anything under it; the added separator
                    // keeps "logs" from excluding "logs2". Case is ignored.
                    foreach (string file in files.Where(f => !excludes.Any(e => f.Equals(e, StringComparison.OrdinalIgnoreCase)
                        || f.StartsWith(e + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))))
                    {
                        // Zip entry names use '/' as separator.
                        zip.CreateEntryFromFile(file, file.Substring(parent.Length).TrimStart(Path.DirectorySeparatorChar).Replace('\\', '/'));
                    }
                }
            }

            return path;
        }

        private static void SendEmail(EmailParams email, string description, string attachment)
        {
            // Port is a string; int.Parse throws FormatException for a non-number before anything
            // is sent.
            using (var client = new SmtpClient(email.Server, int.Parse(email.Port)))
            using (var message = new MailMessage { From = new MailAddress(email.From), Subject = email.Subject, Body = description })
            {
                // With a null AccountName no credentials are set and the server is used without a
                // login.
                if (email.AccountName != null)
                    client.Credentials = new NetworkCredential(email.AccountName, email.AccountPasswd);

                foreach (string recipient in email.Emails)
                    message.To.Add(recipient);

                if (attachment != null)
                    message.Attachments.Add(new Attachment(attachment));

                client.Send(message);
            }
        }

        /// <summary>
        /// Opens a mailto: link in the desktop's mail client; the link cannot attach the zip, so the body names its path.
        /// </summary>
        private static void OpenEmailClient(EmailClientParams emailClient, string description, string attachment)
        {
            string body = attachment != null ? string.Format("{0}\r\n{1}", description, attachment) : description;
            // Addresses are joined by commas unescaped; subject and body are escaped, so "&"
            // becomes %26 and cannot split the query. A null subject or body gives an empty one.
            string link = string.Format("mailto:{0}?subject={1}&body={2}", string.Join(",", emailClient.Emails),
                Uri.EscapeDataString(emailClient.Subject ?? string.Empty), Uri.EscapeDataString(body ?? string.Empty));

            // UseShellExecute must be true for a mailto: link to open its handler; on .NET Core it
            // defaults to false.
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }

        /// <summary>
        /// Creates the issue through Redmine's REST API, after uploading the zip for its token.
        /// </summary>
        private static void CreateRedmineIssue(RedmineRestParams redmine, string attachment)
        {
            // The description gets one "\nName: value" line per non-null version field, e.g. "It
            // crashed.\nOS version: Windows 10".
            var issue = new JObject(
                new JProperty("project_id", redmine.ProjectIdentifier),
                new JProperty("tracker_id", redmine.TrackerName),
                new JProperty("subject", redmine.Subject),
                new JProperty("description", redmine.Description + Line("Application version", redmine.AppVersion)
                    + Line("OS version", redmine.OSVersion) + Line("Licence id", redmine.LicenceId)));

            if (attachment != null)
            {
                string name = Path.GetFileName(attachment);
                // Redmine answers an upload with a token, which the issue's uploads then
                // reference; the issue alone cannot carry the file.
                var upload = JObject.Parse(Post(redmine, string.Format("uploads.json?filename={0}", Uri.EscapeDataString(name)),
                    "application/octet-stream", File.ReadAllBytes(attachment)));
                // The attachment is always the zip of CreateAttachment, hence the fixed content
                // type.
                issue["uploads"] = new JArray(new JObject(new JProperty("token", upload["upload"]["token"]),
                    new JProperty("filename", name), new JProperty("content_type", "application/zip")));
            }

            // WebClient throws on an error status; if this POST fails after the upload, the upload
            // is left without an issue.
            Post(redmine, "issues.json", "application/json", Encoding.UTF8.GetBytes(new JObject(new JProperty("issue", issue)).ToString()));
        }

        private static string Line(string name, string value)
        {
            // Line("OS version", "Windows 10") gives "\nOS version: Windows 10"; a null value
            // gives "".
            return value != null ? string.Format("\n{0}: {1}", name, value) : string.Empty;
        }

        /// <summary>
        /// POSTs data to the path under --url, with basic authentication of --name/--passwd, and returns the answer.
        /// </summary>
        private static string Post(RedmineRestParams redmine, string path, string contentType, byte[] data)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                // Set by hand so every request carries the login without waiting for a challenge;
                // "admin:admin" gives "Basic YWRtaW46YWRtaW4=".
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(redmine.Login + ":" + redmine.Passwd));
                return Encoding.UTF8.GetString(client.UploadData(string.Format("{0}/{1}", redmine.Url.TrimEnd('/'), path), data));
            }
        }
    }
}
