/*
 * A mail template's subject, addresses and default folder.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class TemplateInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// The To, CC and BCC addresses are each held as one string.
        /// </summary>
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public bool IsLocal { get; set; }
        public FolderInfo DefaultFolder { get; set; }
    }
}
