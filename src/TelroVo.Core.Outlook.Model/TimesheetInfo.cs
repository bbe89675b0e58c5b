/*
 * One timesheet booking for a case, with its billing items.
 */
using System;
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A timesheet activity to book on a case.
    /// </summary>
    public class TimesheetInfo
    {
        public int CaseID { get; set; }
        public int DocumentId { get; set; }
        public int ActivityTypeID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Stored as a double, so fractional durations are possible.
        /// </summary>
        public double Duration { get; set; }
        public DateTime Date { get; set; }
        public int OfficeMemberID { get; set; }
        /// <summary>
        /// Starts empty, so billing items can be added without a null check.
        /// </summary>
        public List<BillingItemInfo> BillingItems { get; set; } = new List<BillingItemInfo>();
    }
}
