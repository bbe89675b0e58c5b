using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// A shell shown beside a page (the menu beside a new mail), with a navigation of its own.
    /// </summary>
    public interface ISideShellViewModel : IViewModel, IFrame
    {
        INavigationService _navigationService { get; set; }

        ISideShellViewModel SideContent { get; set; }

        void NavigateToViewModel<T>(MailItemInfo mailItemInfo) where T : IViewModel;
    }
}
