namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// Protocols to report the problem, named by --type.
    /// </summary>
    public enum ProtocolTypes
    {
        EmailClient,
        Email,
        /// <summary>
        /// Http has no sender: reading options.Protocol for it throws NotSupportedException. Tests
        /// show --type ignores case.
        /// </summary>
        Http,
        RedmineRest
    }
}
