using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the actions on a filed mail.
    /// </summary>
    public interface IMenuViewModel : IViewModel
    {
    }
}
