/*
 * A task type as an ID and a name.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class TaskType
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
