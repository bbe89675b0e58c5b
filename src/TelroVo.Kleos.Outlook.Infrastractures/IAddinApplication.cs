/*
 * Contract that AddinApplication implements. Each GetAndTrackShellViewModel call makes a new shell
 * and keeps it in a list, and GestState reads persisted state. A shell not passed to
 * UntrackShellViewModel stays in that list undisposed.
 */
using System.Globalization;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IAddinApplication
    {
        IEnviromentViewModel Enviroment { get; }
        CultureInfo CultureInfo { get; set; }
        IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, bool newInspetor = false, MailItemInfo mailItem = null);
        IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, IWindowService windowService, bool newInspetor = false, MailItemInfo mailItem = null, bool isAddinEnabled = true);
        void UntrackShellViewModel(IShellViewModel viewModeltoUntrack);
        T GestState<T>(string Key);
    }
}
