using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the filing of a received or sent mail.
    /// </summary>
    public interface IFiledViewModel : IViewModel
    {
    }
}
