/*
 * Parameters for the Email protocol. Unlike EmailClientParams its fields are writable, so
 * CmdOptions sets the account name and password after construction, while host, port, sender,
 * recipients and subject come through the constructor.
 */
namespace WELNEVEL.NAVIS.BugReporter
{
    public sealed class EmailParams: IProtocol
    {
        ProtocolTypes IProtocol.ProtocolType { get { return ProtocolTypes.Email; } }

        public string[] Emails;
        public string Subject;
        public string AccountName;
        public string AccountPasswd;
        public string Server;
        public string Port;
        public string From;

        public EmailParams(string host, string port, string from, string[] emails, string subject)
        {
            Emails = emails;
            Subject = subject;
            Server = host;
            Port = port;
            From = from;
        }
    }
}
