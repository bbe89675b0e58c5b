/*
 * Grants held as two string lists, both of which start empty.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class WKPermission
    {
        public List<string> ModuleGrants { get; set; } = new List<string>();
        public List<string> ObjectTypeOperationGrants { get; set; } = new List<string>();
    }
}
