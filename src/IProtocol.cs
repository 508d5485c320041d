namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// Parameters of a protocol which sends the report.
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// Type of the protocol.
        /// </summary>
        ProtocolTypes ProtocolType { get; }
    }
}
