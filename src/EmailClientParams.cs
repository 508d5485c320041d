/*
 * Holds, in readonly fields, the recipients and subject for the EmailClient protocol;
 * CmdOptions.Protocol builds it and its setter reads it back.
 */
namespace WELNEVEL.NAVIS.BugReporter
{
    public sealed class EmailClientParams: IProtocol
    {
        ProtocolTypes IProtocol.ProtocolType { get { return ProtocolTypes.EmailClient; } }

        public readonly string[] Emails;
        public readonly string Subject;

        public EmailClientParams(string[] emails, string subject)
        {
            Emails = emails;
            Subject = subject;
        }
    }
}
