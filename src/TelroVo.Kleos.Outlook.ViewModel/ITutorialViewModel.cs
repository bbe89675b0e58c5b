using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the tutorial.
    /// </summary>
    public interface ITutorialViewModel : IViewModel
    {
    }
}
