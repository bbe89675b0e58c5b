using System;
using System.Collections.Generic;
using System.Threading;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// What all the pages share: the user, the selected mail, the country and the cancellation of pending calls.
    /// </summary>
    public interface IEnviromentViewModel
    {
        event EventHandler<MailEventArgs> MailSent;
        UserStatus UserOpStatus { get; }
        MailItemInfo MailItem { get; }
        IEnumerable<LanguageInfo> Languages { get; set; }
        string CountryCode { get; }
        void SendMail(MailItemInfo mailItem, int caseID, int folderID);
        void UpdateMail(MailItemInfo mailItem);
        LoginPersisterState GetUserInfo();
        void SetUserInfo(LoginPersisterState userInfo);
        void ResetUserInfo();
        CancellationToken GetCancellationToken();
        void InvalidateCancellationToken();
        void RefreshCancellationToken();
        void SetCountryCode(string countryCode);
    }
}
