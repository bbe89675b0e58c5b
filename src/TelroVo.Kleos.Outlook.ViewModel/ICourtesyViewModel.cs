using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the page shown when the selection cannot be worked on.
    /// </summary>
    public interface ICourtesyViewModel : IViewModel
    {
    }
}
