using System;

namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// Parameters for the Http protocol, set only through the constructor. CmdOptions.Protocol
    /// neither builds this type nor accepts it when assigned.
    /// </summary>
    public sealed class HttpParams: IProtocol
    {
        ProtocolTypes IProtocol.ProtocolType { get { return ProtocolTypes.Http; } }

        /// <summary>
        /// Uri for HttpParams.
        /// </summary>
        public readonly string Uri;

        /// <summary>
        /// Name for accessing.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Password to access.
        /// </summary>
        public readonly string Passwd;

        public HttpParams(string uri, string name, string passwd)
        {
            Uri = uri;
            Name = name;
            Passwd = passwd;
        }
    }
}
