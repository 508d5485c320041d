namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// Redmine Rest Protocol.
    /// Doc: http://www.redmine.org/projects/redmine/wiki/Rest_api
    ///      http://www.redmine.org/projects/redmine/wiki/Rest_Issues
    ///      http://www.redmine.org/projects/redmine/wiki/Rest_Attachments
    /// </summary>
    public sealed class RedmineRestParams : IProtocol
    {
        /// <summary>
        /// Reported as RedmineRest, which CmdOptions.Protocol maps to and from the Redmine options.
        /// </summary>
        ProtocolTypes IProtocol.ProtocolType { get { return ProtocolTypes.RedmineRest; } }

        /// <summary>
        /// URL to redmine project.
        /// </summary>
        public string Url;

        /// <summary>
        /// Login used to access project.
        /// </summary>
        public string Login;

        /// <summary>
        /// Passwd used to login to the project.
        /// </summary>
        public string Passwd;

        /// <summary>
        /// Subject of issue to crate.
        /// </summary>
        public string Subject;

        /// <summary>
        /// Description of issue to create.
        /// </summary>
        public string Description;

        /// <summary>
        /// Redmine project identifier.
        /// </summary>
        public string ProjectIdentifier;

        /// <summary>
        /// Tracker name.
        /// </summary>
        public string TrackerName;

        /// <summary>
        /// Application version.
        /// </summary>
        public string AppVersion;

        /// <summary>
        /// Licence identifier.
        /// </summary>
        public string LicenceId;

        /// <summary>
        /// OS version.
        /// </summary>
        public string OSVersion;

        /// <summary>
        /// Parameter order differs from field order and all parameters are strings, so a swapped
        /// argument still compiles. CmdOptions.Protocol passes them in this order. Description is
        /// not a parameter and is set afterwards.
        /// </summary>
        public RedmineRestParams(string uri, string projectIdentifier, string trackerName, string login, string passwd, string subject, 
            string osVersion, string appVersion, string licenceId)
        {
            // The uri parameter is stored as Url.
            Url = uri;
            Login = login;
            Passwd = passwd;
            ProjectIdentifier = projectIdentifier;
            TrackerName = trackerName;
            Subject = subject;
            AppVersion = appVersion;
            LicenceId = licenceId;
            OSVersion = osVersion;
        }
    }
}
