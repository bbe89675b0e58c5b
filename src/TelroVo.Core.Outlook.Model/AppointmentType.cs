/*
 * Describes one appointment type: id, name, active flag and a location.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class AppointmentType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public string Location { get; set; }
    }
}
