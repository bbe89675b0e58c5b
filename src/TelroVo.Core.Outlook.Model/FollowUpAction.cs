/*
 * Pairs a follow-up action's ID with its Name.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class FollowUpAction
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
