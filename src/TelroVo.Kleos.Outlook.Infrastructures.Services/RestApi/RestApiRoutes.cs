/*
 * Holds the relative paths for the configuration, authentication, REST and Office add-in servers
 * as composite format strings. Format fills a route's placeholders with URI-escaped
 * invariant-culture text, and Combine joins a base address to a path. Routes without placeholders
 * are used as they are.
 */
namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Every resource path the add-in calls, in one place. Paths are relative to the server named in each group;
    /// the placeholders take values escaped for a URI.
    /// </summary>
    public static class RestApiRoutes
    {
        // Configuration server (the environment's URI).
        public const string Configuration = "configuration?site={0}";

        // Authentication server.
        public const string Token = "connect/token";
        /// <summary>
        /// Like Token, this is appended to the authority, which is kept with a trailing slash.
        /// </summary>
        public const string Authorize = "connect/authorize";

        // REST API.
        public const string UserContext = "user/context";
        public const string UserPermissions = "user/permissions";
        public const string Logoff = "session/logoff";
        public const string Languages = "languages";
        public const string RecentCases = "cases/recent";
        public const string SearchCases = "cases?filter={0}";
        public const string CaseDetection = "cases/detection";
        public const string Case = "cases/{0}";
        public const string CaseFolders = "cases/{0}/folders";
        /// <summary>
        /// Takes two values: Format(CaseFoldersOfTipology, 42, "a b") gives
        /// cases/42/folders?tipology=a%20b.
        /// </summary>
        public const string CaseFoldersOfTipology = "cases/{0}/folders?tipology={1}";
        public const string CaseRecipients = "cases/{0}/recipients";
        public const string DefaultFolders = "folders/default";
        public const string SearchRecipients = "recipients?filter={0}";
        public const string Mails = "mails";
        /// <summary>
        /// The unique id goes into the query string; Format escapes characters such as &amp; or =
        /// so it stays one parameter.
        /// </summary>
        public const string MailSaved = "mails/saved?uniqueId={0}";
        public const string Documents = "documents";
        public const string DocumentContent = "documents/{0}/content";
        public const string DocumentPdf = "documents/{0}/pdf";
        public const string DocumentFollowUps = "documents/{0}/followups";
        public const string FollowUps = "followups";
        public const string FollowUpActions = "followups/actions";
        public const string AppointmentTypes = "appointments/types";
        public const string Appointments = "appointments";
        public const string TaskTypes = "tasks/types";
        public const string TaskStates = "tasks/states";
        public const string Tasks = "tasks";
        public const string OfficeMembers = "officemembers";
        public const string ActivityOwners = "activities/owners";
        public const string BookingOwners = "activities/owners/booking";
        public const string Option = "options/{0}";
        public const string Options = "options";
        public const string SearchTemplates = "templates?search={0}";
        public const string RecentTemplates = "templates/recent";
        public const string CompileTemplate = "templates/compile";
        public const string CompileTemplateAnswers = "templates/compile/answers";
        public const string TsActivityTypes = "timesheets/activitytypes";
        public const string Timesheets = "timesheets";
        public const string TimesheetCap = "timesheets/cap";

        // Office add-in service.
        public const string OfficeSearchCases = "cases/search";
        public const string OfficeSearchDocuments = "documents/search";

        /// <summary>
        /// The route with its placeholders filled, each value escaped.
        /// </summary>
        public static string Format(string route, params object[] values)
        {
            // The values are copied into a new array, so the caller's array is left as it was.
            object[] escaped = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Numbers and dates are written in the invariant culture, and null becomes an
                // empty string. EscapeDataString also escapes /, so a value cannot add path
                // segments or query parameters.
                escaped[i] = System.Uri.EscapeDataString(System.Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
            }
            // string.Format throws FormatException when the route has a placeholder index with no
            // value; extra values are ignored.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, route, escaped);
        }

        /// <summary>
        /// A base URI and a path joined by exactly one slash.
        /// </summary>
        public static string Combine(string baseUri, string path)
        {
            // A base ending in h/ and the path /configuration?site=x give h/configuration?site=x;
            // slashes inside either part are kept.
            return baseUri.TrimEnd('/') + "/" + path.TrimStart('/');
        }
    }
}
