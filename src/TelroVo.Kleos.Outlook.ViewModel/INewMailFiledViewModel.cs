using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: a new mail already filed.
    /// </summary>
    public interface INewMailFiledViewModel : IViewModel
    {
    }
}
