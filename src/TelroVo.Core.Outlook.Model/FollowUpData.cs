using System;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A follow-up set on a filed document.
    /// </summary>
    public class FollowUpData
    {
        public int DocumentId { get; set; }
        public int ActionID { get; set; }
        public string Note { get; set; }
        public int OwnerID { get; set; }
        public DateTime Date { get; set; }
    }
}
