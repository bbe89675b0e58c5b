using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the check of the user's permission to create documents.
    /// </summary>
    public interface IAuthorizationViewModel : IViewModel
    {
    }
}
