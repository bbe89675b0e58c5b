/*
 * Carries a filed mail's case, folder and document ids, its thread and unique ids, header fields,
 * date and flags as plain values.
 */
using System;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// The description of a mail sent to the server when the mail is filed.
    /// </summary>
    public class EmailInfo
    {
        public int CaseID { get; set; }
        public int FolderID { get; set; }
        public int DocumentId { get; set; }
        public string UniqueID { get; set; }
        public string ThreadID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// From, To, CC and BCC are single strings here, whereas MailItemInfo keeps recipients as
        /// RecipientInfo lists.
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public DateTime MailDate { get; set; }
        public bool IsDraft { get; set; }
        public bool IsNewMail { get; set; }
        public MailStoreMode MailStoreMode { get; set; }
        public string FileExtension { get; set; }
    }
}
