/*
 * Holds a case's id, names, reference, client, fee and hour caps, and whether the mail was already
 * saved, with that document's id.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class CaseInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Reference { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// Not initialized, so Folders is null until assigned.
        /// </summary>
        public List<FolderInfo> Folders { get; set; }
        public double CapOnFees { get; set; }
        public double CapOnHours { get; set; }
        public bool IsMailAlreadySaved { get; set; }
        public int DocumentIdMailSaved { get; set; }
    }
}
