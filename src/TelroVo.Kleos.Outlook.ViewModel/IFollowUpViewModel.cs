using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the creation of a follow-up.
    /// </summary>
    public interface IFollowUpViewModel : IViewModel
    {
    }
}
