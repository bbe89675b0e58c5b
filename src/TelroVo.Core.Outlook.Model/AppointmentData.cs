/*
 * Holds an appointment's case, type, owner, subject, location, start and end times, full-day flag
 * and related document ids.
 */
using System;
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// An appointment to book on a case.
    /// </summary>
    public class AppointmentData
    {
        public int CaseID { get; set; }
        /// <summary>
        /// Starts as an empty list, so ids can be added without a null check.
        /// </summary>
        public List<int> DocumentIDs { get; set; } = new List<int>();
        public int TypeID { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsFullDay { get; set; }
        public int OwnerID { get; set; }
    }
}
