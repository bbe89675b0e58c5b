using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the creation of an appointment.
    /// </summary>
    public interface IAppointmentViewModel : IViewModel
    {
    }
}
