using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Navigation target: the sign-in.
    /// </summary>
    public interface ILoginViewModel : IViewModel
    {
    }
}
