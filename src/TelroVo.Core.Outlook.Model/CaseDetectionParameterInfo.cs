using System;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// What the server needs to find the case a mail belongs to.
    /// </summary>
    public class CaseDetectionParameterInfo
    {
        public string SubjectEMail { get; set; }
        public string Senders { get; set; }
        public string Recipients { get; set; }
        public string ThreadID { get; set; }
        public string EmailUniqueID { get; set; }
        public int FolderTipology { get; set; }
        public DateTime ReceivedTime { get; set; }
    }
}
