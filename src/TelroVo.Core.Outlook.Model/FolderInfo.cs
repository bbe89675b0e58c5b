/*
 * Describes one folder with ids, names and BoxType; Children nests further FolderInfo objects into
 * a tree and is null until assigned.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class FolderInfo
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; }
        public string UnlocalizedName { get; set; }
        public FolderType BoxType { get; set; }
        public bool IsCaseRelated { get; set; }
        public List<FolderInfo> Children { get; set; }
    }
}
