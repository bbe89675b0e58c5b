using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the choice of a mail template.
    /// </summary>
    public interface IMailPatternViewModel : IViewModel
    {
    }
}
