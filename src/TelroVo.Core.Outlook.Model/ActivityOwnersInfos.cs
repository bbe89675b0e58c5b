/*
 * Bundles the current user's id with lists of office members and owner groups.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class ActivityOwnersInfos
    {
        public int CurrentUser { get; set; }
        public List<OfficeMemberInfo> OfficeMembers { get; set; }
        public List<GroupOwner> Groups { get; set; }
    }
}
