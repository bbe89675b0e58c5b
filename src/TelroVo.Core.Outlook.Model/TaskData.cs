/*
 * Task fields sent when a task is created on a case.
 */
using System;
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A task to create on a case.
    /// </summary>
    public class TaskData
    {
        public int CaseID { get; set; }
        /// <summary>
        /// Starts as an empty list, so IDs can be added without a null check.
        /// </summary>
        public List<int> DocumentIDs { get; set; } = new List<int>();
        public int TypeID { get; set; }
        public int StateID { get; set; }
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public int ReminderDays { get; set; }
        /// <summary>
        /// Owner and group are nullable, so either can be left unset.
        /// </summary>
        public int? OwnerID { get; set; }
        public int? GroupID { get; set; }
    }
}
