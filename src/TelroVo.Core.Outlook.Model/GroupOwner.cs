/*
 * Pairs an owner group's ID with its Name, as listed in ActivityOwnersInfos.Groups.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class GroupOwner
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
