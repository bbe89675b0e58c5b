/*
 * Wraps one Outlook Explorer window and turns its SelectionChange and Close events into
 * InvalidateControl and Close events of its own. It also holds the window's task pane and a
 * cancellation source. Dispose unhooks the window's events once, then cancels and releases the
 * source.
 */
using System;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// One Outlook main window with its task pane. A selection change asks the ribbon to show or hide the
    /// Kleos group again; the window's closing is passed on through Close.
    /// </summary>
    internal sealed class OutlookExplorer : IDisposable
    {
        private Explorer _window;
        /// <summary>
        /// RefreshToken replaces this source, so Token hands out a token of the current source
        /// only.
        /// </summary>
        private CancellationTokenSource _cancToken;

        public Guid ExplorerGuid;

        public OutlookExplorer(Explorer explorer)
        {
            _window = explorer;
            ExplorerGuid = Guid.NewGuid();
            // The events are hooked through ExplorerEvents_10_Event because Explorer also has a
            // Close method, whose name hides the Close event on the plain interface.
            _cancToken = new CancellationTokenSource();
            ((ExplorerEvents_10_Event)_window).SelectionChange += m_Window_SelectionChange;
            ((ExplorerEvents_10_Event)_window).Close += OutlookExplorerWindow_Close;
        }

        public event EventHandler Close;

        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        public CustomTaskPane TaskPane { get; set; }

        internal CancellationToken Token => _cancToken.Token;

        internal Explorer Window => _window;

        internal void RefreshToken()
        {
            // The old source is cancelled before it is replaced, so work still holding an earlier
            // token sees the cancellation.
            _cancToken.Cancel();
            _cancToken = new CancellationTokenSource();
        }

        public void Dispose()
        {
            // A second Dispose skips the unhooking because _window is already null.
            if (_window != null)
            {
                ((ExplorerEvents_10_Event)_window).SelectionChange -= m_Window_SelectionChange;
                ((ExplorerEvents_10_Event)_window).Close -= OutlookExplorerWindow_Close;
                _window = null;
            }

            try
            {
                // Cancel comes before Dispose so that holders of the last token are told to stop.
                _cancToken.Cancel();
                _cancToken.Dispose();
            }
            catch (System.Exception)
            {
                // Already disposed: nothing is left to release.
            }
        }

        private void m_Window_SelectionChange()
        {
            RaiseInvalidateControl(KleosOutlookRibbon.KleosGroupId);
        }

        private void OutlookExplorerWindow_Close()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseInvalidateControl(string controlID)
        {
            InvalidateControl?.Invoke(this, new InvalidateEventArgs(controlID));
        }
    }
}
