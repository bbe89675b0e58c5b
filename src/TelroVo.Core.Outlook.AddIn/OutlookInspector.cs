using System;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using TelroVo.Core.KleosOutlookAddIn.AddinHelpers;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// One Outlook item window with its task pane. It keeps the window's item until it is disposed; coming back
    /// to the window asks the ribbon to read the Kleos button's state again, and the window's closing is passed
    /// on through Close.
    /// </summary>
    internal class OutlookInspector : IDisposable
    {
        private Inspector _window;
        private MailItem _mail;
        private AppointmentItem _appointment;
        private ContactItem _contact;
        private TaskItem _task;
        private MailHelper _helper;
        private readonly MailItem _currentMail;

        public Guid InspectorGuid;
        public CancellationTokenSource _cancToken;

        public OutlookInspector(Inspector inspector)
        {
            _window = inspector;
            InspectorGuid = Guid.NewGuid();
            _cancToken = new CancellationTokenSource();

            var item = inspector.CurrentItem;
            _mail = item as MailItem;
            _appointment = item as AppointmentItem;
            _contact = item as ContactItem;
            _task = item as TaskItem;
            _currentMail = _mail;
            _helper = new MailHelper(_mail);

            ((InspectorEvents_10_Event)_window).Close += OutlookInspectorWindow_Close;
            ((InspectorEvents_10_Event)_window).Activate += OutlookInspectorWindow_Activate;
        }

        public event EventHandler Close;

        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        public CustomTaskPane TaskPane { get; set; }

        internal Inspector Window => _window;

        internal MailItem CurrentMail => _currentMail;

        internal MailHelper Helper => _helper;

        internal void InvalidToken()
        {
            _cancToken.Cancel();
        }

        private void OutlookInspectorWindow_Activate()
        {
            RaiseInvalidateControl(KleosOutlookRibbon.KleosButtonId);
        }

        public void Dispose()
        {
            if (_window != null)
            {
                ((InspectorEvents_10_Event)_window).Close -= OutlookInspectorWindow_Close;
                ((InspectorEvents_10_Event)_window).Activate -= OutlookInspectorWindow_Activate;
                _window = null;
            }

            // The item references would keep the closed window's item alive in Outlook.
            _mail = null;
            _appointment = null;
            _contact = null;
            _task = null;
            _cancToken?.Dispose();
        }

        private void OutlookInspectorWindow_Close()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseInvalidateControl(string controlID)
        {
            InvalidateControl?.Invoke(this, new InvalidateEventArgs(controlID));
        }
    }
}
