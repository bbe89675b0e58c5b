using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the booking of a timesheet activity.
    /// </summary>
    public interface IBookActivityViewModel : IViewModel
    {
    }
}
