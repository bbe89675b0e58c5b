/*
 * A page view model exposes the environment view model it works under.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IPageViewModel
    {
        IEnviromentViewModel EnvironmentVM { get; }
    }
}
