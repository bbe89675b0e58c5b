using Microsoft.Office.Interop.Outlook;
using TelroVo.Core.DocumentHelper.Mail;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    /// <summary>
    /// Reads what the add-in keeps in a mail: the thread id that ties it to its conversation.
    /// </summary>
    internal class MailHelper
    {
        private readonly MailItem _mail;

        public MailHelper(MailItem mail)
        {
            _mail = mail;
        }

        internal string GetThreadID()
        {
            if (_mail == null)
            {
                return null;
            }

            var threadId = ThreadIDManager.GetThreadID(_mail.HTMLBody);
            return string.IsNullOrEmpty(threadId) ? ThreadIDManager.FindThreadID(_mail.Body) : threadId;
        }
    }
}
