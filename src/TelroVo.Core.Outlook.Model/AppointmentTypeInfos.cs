/*
 * Lists appointment types with the default type ids for imported and new emails.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class AppointmentTypeInfos
    {
        public int DefaultTypeId_ImportEmail { get; set; }
        public int DefaultTypeId_NewEmail { get; set; }
        public List<AppointmentType> Types { get; set; }
    }
}
