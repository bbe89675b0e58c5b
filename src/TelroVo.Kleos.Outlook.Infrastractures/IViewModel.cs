/*
 * Members every view model exposes: the mail it concerns, back navigation through a command,
 * whether it is shown in a detached window, and a bool callback.
 */
using System;
using System.Windows.Input;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IViewModel
    {
        MailItemInfo MailItem { get; set; }
        bool CanGoBack { get; }
        ICommand GoBackCommand { get; }
        bool IsDetachedWindow { get; set; }
        Action<bool> Action { get; set; }
    }
}
