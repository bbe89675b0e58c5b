/*
 * Task types together with the default type IDs for new and imported emails.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class TaskTypeInfos
    {
        public int DefaultTaskType_NewEmail { get; set; }
        public int DefaultTaskType_ImportEmail { get; set; }
        public List<TaskType> Types { get; set; }
    }
}
