/*
 * Event arguments that carry the MailItemInfo of the mail an event concerns.
 */
using System;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public class MailEventArgs : EventArgs
    {
        public MailItemInfo MailInfo { get; set; }
    }
}
