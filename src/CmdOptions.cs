/*
 * Holds the bug reporter's command-line options as fields bound by CommandLine attributes, and
 * turns them back into an argument string. ToString joins the per-option AsArgument properties,
 * each of which yields an empty string for an unset value, so only set options appear. The
 * Protocol property maps between these flat fields and one IProtocol parameter object. Its getter
 * builds the object selected by the type option, and its setter copies an object's values back
 * into the fields and the type option. The attributes and the string builders share the
 * option-name constants, so both use the same names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommandLine;

using WELNEVEL.SystemEx;
using CommandLine.Text;
using System.Reflection;

namespace WELNEVEL.NAVIS.BugReporter
{
    class CmdOptions: Singleton<CmdOptions>
    {
        /// <summary>
        /// Long option names, used with no short form in the attributes below and prefixed with --
        /// by the AsArgument properties.
        /// </summary>
        public const string PROCESS_NAME = "process-name";
        public const string PROCESS_ID = "process-id";
        public const string APPLICATION_NAME = "app-name";
        public const string INCLUDE = "include";
        public const string EXCLUDE = "exclude";
        public const string EXECUTE = "execute";

        /// <summary>
        /// Separates values inside one include or exclude option; IncludeAsArgument and
        /// ExcludeAsArgument join with the same character, so "a;b" parses back into two paths.
        /// </summary>
        public const char PATH_SEPARATOR = ';';
        public const char RECIPIENT_SEPARATOR = ',';

        /// <summary>
        /// Option names for the report protocol; which of them are used depends on the chosen type,
        /// see Protocol.
        /// </summary>
        public const string PROTOCOL_TYPE = "type";
        public const string SUBJECT = "subject";
        public const string RECIPIENTS = "recipients";
        public const string SERVICE = "service";
        public const string NAME = "name";
        public const string PASSWD = "passwd";
        public const string FROM = "from";
        public const string HOST = "host";
        public const string PORT = "port";
        public const string URL = "url";
        public const string PROJECT_IDENTIFIER = "projectid";
        public const string TRACKER_NAME = "trackerid";
        public const string APP_VERSION = "appversion";
        public const string LICENCE_ID = "licenceid";
        public const string DESCRIPTION = "description";
        public const string OS_VERSION = "osversion";

        [CommandLine.Option(null, PROCESS_NAME, Required = true,
            HelpText = "Process name.")]
        public string ProcessName = null;

        /// <summary>
        /// -1 marks an unset id, and ProcessIdAsArgument only emits ids of zero or more.
        /// </summary>
        [CommandLine.Option(null, PROCESS_ID, Required = true,
            HelpText = "Process Id.")]
        public int ProcessId = -1;

        [CommandLine.Option(null, EXECUTE, Required = false,
            HelpText = "Process to excute when restart is performed.")]
        public string Execute = null;

        [CommandLine.Option(null, APPLICATION_NAME, Required = false,
            HelpText = "Name of application which is reporting.")]
        public string ApplicationName = null;

        /// <summary>
        /// Split on ';' when parsed; stays null when the option is absent.
        /// </summary>
        [CommandLine.OptionList(null, INCLUDE, Separator = PATH_SEPARATOR, Required = false,
            HelpText = "Paths which will be included to report message.")]
        public IEnumerable<string> IncludePaths = null;

        [CommandLine.OptionList(null, EXCLUDE, Separator = PATH_SEPARATOR, Required = false,
            HelpText = "Path which will be removed from report attechment.")]
        public IEnumerable<string> ExcludePaths = null;

        /// <summary>
        /// Free values after the options, with at most one element allowed; ItemsAsArgument writes
        /// them quoted at the end of the string.
        /// </summary>
        [CommandLine.ValueList(typeof(List<string>), MaximumElements = 1)]
        public IEnumerable<string> Items = null;

        /// <summary>
        /// Protocol.
        /// </summary>
        [CommandLine.Option(null, PROTOCOL_TYPE, Required = true,
            HelpText = "Define protocol type to report the problem.")]
        public string ProtocolType = null;

        [CommandLine.Option(null, SUBJECT)]
        public string Subject = null;

        /// <summary>
        /// Split on ',' rather than the path separator; the EmailClient and Email protocols need
        /// it, because their objects are built from Recipients.ToArray().
        /// </summary>
        [CommandLine.OptionList(null, RECIPIENTS, Separator = RECIPIENT_SEPARATOR)]
        public IEnumerable<string> Recipients = null;

        [CommandLine.Option(null, SERVICE)]
        public string Service = null;

        [CommandLine.Option(null, NAME)]
        public string AccountName = null;

        [CommandLine.Option(null, PASSWD)]
        public string AccountPasswd = null;

        [CommandLine.Option(null, FROM)]
        public string From = null;

        [CommandLine.Option(null, HOST)]
        public string Host = null;

        [CommandLine.Option(null, PORT)]
        public string Port = null;

        [CommandLine.Option(null, URL)]
        public string Url = null;

        [CommandLine.Option(null, PROJECT_IDENTIFIER)]
        public string ProjectIdentifier = null;

        [CommandLine.Option(null, TRACKER_NAME)]
        public string TrackerName = null;

        [CommandLine.Option(null, APP_VERSION)]
        public string AppVersion = null;

        [CommandLine.Option(null, OS_VERSION)]
        public string OSVersion = null;

        [CommandLine.Option(null, LICENCE_ID)]
        public string LicenceId = null;

        [CommandLine.Option(null, DESCRIPTION)]
        public string Description = null;

        /// <summary>
        /// Builds the help screen titled with the executable's file name without extension, taken
        /// from the assembly's code base URI, and lists every option through AddOptions; the
        /// HelpText is returned through its conversion to string.
        /// </summary>
        [HelpOption("?", "help", HelpText = "Display this help screen.")]
        public string GetUsage()
        {
            var help = new HelpText(Path.GetFileNameWithoutExtension(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath));
            help.Copyright = new CopyrightInfo("Example Software Ltd.", 2011);
            help.AddOptions(this);
            return help;
        }

        /// <summary>
        /// Concatenates the non-empty argument fragments in a fixed order, each ending with a
        /// space. Exclude paths are written only when include paths are non-empty, and all protocol
        /// fields are skipped when ProtocolType is null. Example: with name app, id 42 and nothing
        /// else set, the result is --process-name="app" --process-id=42 followed by one space.
        /// </summary>
        public override string ToString()
        {
            string args = ProcessNameAsArgument;
            args += ProcessIdAsArgument;
            args += ExecuteAsArgument;
            args += ApplicationNameAsArgument;
            // Count() enumerates the list, so an empty list is treated like an absent one.
            if (IncludePaths != null && IncludePaths.Count() > 0)
            {
                args += IncludeAsArgument;
                if (ExcludePaths != null && ExcludePaths.Count() > 0)
                    args += ExcludeAsArgument;
            }

            // Each protocol field is written whenever it is non-null, whatever the type; Host set
            // earlier still appears when the type is RedmineRest.
            if (ProtocolType != null)
            {
                args += ProtocolTypeAsArgument;
                args += SubjectAsArgument;
                args += RecipientsAsArgument;
                args += ServiceAsArgument;
                args += AccountNameAsArgument;
                args += AccountPasswdAsArgument;
                args += FromAsArgument;
                args += HostAsArgument;
                args += PortAsArgument;
                args += UrlAsArgument;
                args += ProjectIdentifierAsArgument;
                args += TrackerNameAsArgument;
                args += DescriptionAsArgument;
                args += AppVersionAsArgument;
                args += OsVersionAsArgument;
                args += LicenceIdAsArgument;
            }

            // Items come last, as bare quoted values with no option name.
            args += ItemsAsArgument;

            return args;
        }

        /// <summary>
        /// String values are wrapped in double quotes so that values containing spaces stay one
        /// argument.
        /// </summary>
        public string ProcessNameAsArgument              
        { get { return ProcessName       != null ? (string.Format("--{0}=\"{1}\" ", PROCESS_NAME        , ProcessName)     ): string.Empty; } }

        /// <summary>
        /// The id is numeric, so it is written without quotes.
        /// </summary>
        public string ProcessIdAsArgument              
        { get { return ProcessId         >= 0    ? (string.Format("--{0}={1} "   , PROCESS_ID          , ProcessId)       ): string.Empty; } }

        public string ApplicationNameAsArgument        
        { get { return ApplicationName   != null ? (string.Format("--{0}=\"{1}\" ", APPLICATION_NAME    , ApplicationName)): string.Empty; } }

        public string ExecuteAsArgument        
        { get { return Execute           != null ? (string.Format("--{0}=\"{1}\" ", EXECUTE             , Execute)): string.Empty; } }

        /// <summary>
        /// Paths are rejoined with ';' inside one quoted value, so [a, b] gives --include="a;b" and
        /// a space.
        /// </summary>
        public string IncludeAsArgument                
        { get { return IncludePaths      != null ? (string.Format("--{0}=\"{1}\" ", INCLUDE             , string.Join(PATH_SEPARATOR.ToString(), IncludePaths))): string.Empty; } }
      
        public string ExcludeAsArgument                
        { get { return ExcludePaths      != null ? (string.Format("--{0}=\"{1}\" ", EXCLUDE             , string.Join(PATH_SEPARATOR.ToString(), ExcludePaths))): string.Empty; } }

        public string ProtocolTypeAsArgument                  
        { get { return ProtocolType      != null ? (string.Format("--{0}=\"{1}\" ", PROTOCOL_TYPE       , ProtocolType)):  string.Empty; } }

        public string SubjectAsArgument                  
        { get { return Subject           != null ? (string.Format("--{0}=\"{1}\" ", SUBJECT             , Subject)):  string.Empty; } }

        /// <summary>
        /// Recipients are rejoined with ',' to match the separator the parser splits on.
        /// </summary>
        public string RecipientsAsArgument                  
        { get { return Recipients        != null ? (string.Format("--{0}=\"{1}\" ", RECIPIENTS          , string.Join(RECIPIENT_SEPARATOR.ToString(), Recipients))):  string.Empty; } }

        public string ServiceAsArgument                  
        { get { return Service           != null ? (string.Format("--{0}=\"{1}\" ", SERVICE             , Service)):  string.Empty; } }

        public string AccountNameAsArgument                  
        { get { return AccountName       != null ? (string.Format("--{0}=\"{1}\" ", NAME                , AccountName)):  string.Empty; } }

        public string AccountPasswdAsArgument              
        { get { return AccountPasswd     != null ? (string.Format("--{0}=\"{1}\" ", PASSWD              , AccountPasswd)):  string.Empty; } }

        /// <summary>
        /// Each item becomes a quoted token, with single spaces between tokens; with no items this
        /// gives an empty string, and no trailing space is added.
        /// </summary>
        public string ItemsAsArgument              
        { get { return (Items != null)           ? string.Join(" ", Items.Select(i => '"' + i + '"')):        string.Empty; } }

        public string FromAsArgument                  
        { get { return From              != null ? (string.Format("--{0}=\"{1}\" ", FROM                , From)):  string.Empty; } }

        public string HostAsArgument                  
        { get { return Host              != null ? (string.Format("--{0}=\"{1}\" ", HOST                , Host)):  string.Empty; } }       

        public string PortAsArgument                  
        { get { return Port              != null ? (string.Format("--{0}=\"{1}\" ", PORT                , Port)):  string.Empty; } }

        public string UrlAsArgument                  
        { get { return Url               != null ? (string.Format("--{0}=\"{1}\" ", URL                , Url)):  string.Empty; } }

        public string ProjectIdentifierAsArgument                  
        { get { return ProjectIdentifier != null ? (string.Format("--{0}=\"{1}\" ", PROJECT_IDENTIFIER , ProjectIdentifier)):  string.Empty; } }

        public string TrackerNameAsArgument                  
        { get { return TrackerName       != null ? (string.Format("--{0}=\"{1}\" ", TRACKER_NAME       , TrackerName)):  string.Empty; } }

        public string AppVersionAsArgument                    
        { get { return AppVersion        != null ? (string.Format("--{0}=\"{1}\" ", APP_VERSION        , AppVersion)):  string.Empty; } }

        public string OsVersionAsArgument                    
        { get { return OSVersion         != null ? (string.Format("--{0}=\"{1}\" ", OS_VERSION         , OSVersion)):  string.Empty; } }

        public string LicenceIdAsArgument                    
        { get { return LicenceId         != null ? (string.Format("--{0}=\"{1}\" ", LICENCE_ID         , LicenceId)):  string.Empty; } }

        public string DescriptionAsArgument                    
        { get { return Description       != null ? (string.Format("--{0}=\"{1}\" ", DESCRIPTION        , Description)):  string.Empty; } }

        /// <summary>
        /// It converts the ProtocolType to enum.
        /// </summary>
        public ProtocolTypes? ProtocolTypeAsEnum
        {
            get
            {
                // Stays null when ProtocolType is null or names no ProtocolTypes member, because
                // Enum.Parse throws in both cases and the exception is swallowed.
                ProtocolTypes? protocol = null;

                try
                {
                    // The match ignores case, so "email" and "Email" both give
                    // ProtocolTypes.Email.
                    protocol = (ProtocolTypes)Enum.Parse(typeof(ProtocolTypes), ProtocolType, true);
                }
                catch { }

                return protocol;
            }
        }

        /// <summary>
        /// It converts the ProtocolType to the IProtocol implementation.
        /// </summary>
        public IProtocol Protocol
        {
            get
            {
                IProtocol p = null;

                // A null or unmatched type falls to default and throws NotSupportedException;
                // ProtocolTypes.Http has no case here, so it throws as well.
                switch (ProtocolTypeAsEnum)
                {
                    // Recipients must be non-null for both email types, since ToArray is called on
                    // it directly.
                    case ProtocolTypes.EmailClient:     p = new EmailClientParams(Recipients.ToArray(), Subject); break;
                    // Account name and password are set through the initializer because the
                    // EmailParams constructor takes no parameters for them.
                    case ProtocolTypes.Email:           p = new EmailParams(Host, Port, From, Recipients.ToArray(), Subject) { AccountName = AccountName, AccountPasswd = AccountPasswd }; break;
                    // Description is likewise set after construction; Login and Passwd come from
                    // the name and passwd options.
                    case ProtocolTypes.RedmineRest:     p = new RedmineRestParams(Url, ProjectIdentifier, TrackerName, AccountName, AccountPasswd, Subject, OSVersion, AppVersion, LicenceId) { Description = Description }; break;
                    default: throw new NotSupportedException(string.Format("The protocol is not supported: '{0}'", ProtocolType));
                }

                return p;
            }
            // Copies a parameter object back into the flat fields so that ToString can pass it on
            // the command line; a null value leaves everything unchanged.
            set
            {
                if (value == null) return;

                // Reads the explicit interface member, so the type string is the enum name, for
                // example "RedmineRest", which ProtocolTypeAsEnum parses back.
                ProtocolType = value.ProtocolType.ToString();

                // Only the fields of the matched type are overwritten; fields left from an earlier
                // protocol remain and are still written by ToString.
                if (value is EmailClientParams) 
                {
                    var emailClientParams = (EmailClientParams)value;
                    Recipients = emailClientParams.Emails;
                    Subject = emailClientParams.Subject;
                    return;
                }

                if (value is EmailParams)
                {
                    var emailParams = (EmailParams)value;
                    Recipients = emailParams.Emails;
                    Subject = emailParams.Subject;
                    Host = emailParams.Server;
                    Port = emailParams.Port;
                    AccountName = emailParams.AccountName;
                    AccountPasswd = emailParams.AccountPasswd;
                    From = emailParams.From;
                    return;
                }

                // Recipients are not touched for this type, and the login and password go into the
                // same fields the Email protocol uses.
                if (value is RedmineRestParams)
                {
                    var redmineRestParams = (RedmineRestParams)value;

                    Subject = redmineRestParams.Subject;
                    AccountName = redmineRestParams.Login;
                    AccountPasswd = redmineRestParams.Passwd;
                    ProjectIdentifier = redmineRestParams.ProjectIdentifier;
                    TrackerName = redmineRestParams.TrackerName;
                    Description = redmineRestParams.Description;
                    Url = redmineRestParams.Url;
                    AppVersion = redmineRestParams.AppVersion;
                    LicenceId = redmineRestParams.LicenceId;
                    OSVersion = redmineRestParams.OSVersion;
                    return;
                }

                // Reached for any other IProtocol implementation, such as HttpParams; by then
                // ProtocolType has already been changed.
                throw new Exception("Protocol support is not implemented");
            }
        }
    }
}
