/*
 * A task state as an ID and a name.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class TaskState
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
