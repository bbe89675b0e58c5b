using System;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// Lets a view model close the window that hosts it.
    /// </summary>
    public class WindowService : IWindowService
    {
        private readonly Action _closeAction;

        public WindowService(Action closeAction)
        {
            _closeAction = closeAction;
        }

        public void Close()
        {
            _closeAction();
        }
    }
}
