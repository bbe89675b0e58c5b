/*
 * A timesheet activity type with its default time and billing items.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class TsActivityTypeInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string NameLocalized { get; set; }
        public bool IsTimeBasedCategory { get; set; }
        public double DefaultTime { get; set; }
        /// <summary>
        /// Unlike TimesheetInfo.BillingItems, this list is not initialised and may be null.
        /// </summary>
        public List<BillingItemInfo> BillingItem { get; set; }
    }
}
