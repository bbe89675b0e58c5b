/*
 * Describes an attachment by id, folder and case ids, name, type, Tipology, path, description,
 * size and last modified time.
 */
using System;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// With no Equals override, list lookups such as TrackAttachment's match only the same
    /// instance.
    /// </summary>
    public class AttachmentsInfo
    {
        public int ID { get; set; }
        public int FolderID { get; set; }
        public int CaseID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Tipology { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }
    }
}
