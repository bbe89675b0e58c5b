/*
 * Holds string constants used as keys, a separator token and a property path. Because they are
 * const, each value is copied into every assembly that reads it when that assembly is compiled, so
 * changing one needs those assemblies rebuilt.
 */
namespace TelroVo.Kleos.Outlook.Model
{
    public static class Constants
    {
        public const string KLEOS_DOC_IDS_KEY = "KleosDocIds";
        public const string KLEOS_DOC_TITLES_KEY = "KleosDocTitles";
        public const string KLEOS_DOC_FILENAMES_KEY = "KleosDocFileNames";
        public const string USER_ID_KEY = "KleosUserId";
        public const string LAWFIRM_KEY = "KleosLawfirm";
        public const string CASE_ID_KEY = "KleosCaseId";
        /// <summary>
        /// This separator is several characters long, so splitting on it takes a string separator
        /// rather than a char.
        /// </summary>
        public const string SEPARATOR = "[SEP]";
        public const string AUTHORITY_URI_KEY = "authority_uri";
        public const string BASEADDRESS_URI_KEY = "baseaddress_uri";
        public const string KFO_VERSION_KEY = "kfo_version";
        public const string KFO_DOWNLOAD_KEY = "kfo_download";
        public const string KFO_DOWNLOAD_SERVER_KEY = "kfo_download_server";
        public const string KOBFF_HOSTNAME_KEY = "office_addin_bff_url";
        public const string MAIL_UNIQUE_ID_NAMESPACE = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-KleosId";
    }
}
