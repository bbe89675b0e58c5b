using System;
using System.Windows.Input;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// The task pane's outer view model: it holds the current page, the busy and error state.
    /// </summary>
    public interface IShellViewModel : IFrame, IDisposable
    {
        ICommand DiscardErrorCommand { get; set; }
        ICommand SeeDetailsCommand { get; set; }
        ILocalizationService LocalizationService { get; }
        void SetIsBusy(bool visibility);
        void SetServiceSettings(ISettingsService settingService);
        void NotifyMailItemChanged(MailItemInfo mailItem);
        void NotifyMultipleMailItemSelected(MailItemInfo[] mailItemsInfo);
        void CheckToken();
        void NavigateToCourtesyView(CourtesyStatus? status = null);
    }
}
