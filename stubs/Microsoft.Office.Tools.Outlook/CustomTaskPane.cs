// Stands in for the VSTO runtime's Microsoft.Office.Tools.CustomTaskPane and CustomTaskPaneCollection: a task
// pane holding a WinForms control beside one Outlook window, shown or hidden through Visible.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public sealed class CustomTaskPane : IDisposable
    {
        private UserControl _control;
        private bool _visible;

        /// <summary>
        /// The title is dropped and the control is kept only for disposal, so setting Visible shows
        /// nothing; Outlook's pane shows the title in its caption and docks the control in the
        /// window.
        /// </summary>
        internal CustomTaskPane(UserControl control, string title, object window)
        {
            _control = control;
            Window = window;
        }

        public event EventHandler VisibleChanged;

        public object Window { get; }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void Dispose()
        {
            _control?.Dispose();
            _control = null;
        }
    }

    public sealed class CustomTaskPaneCollection : IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        public int Count => _panes.Count;

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            customTaskPane?.Dispose();
            return _panes.Remove(customTaskPane);
        }

        public void Dispose()
        {
            foreach (var pane in _panes)
            {
                pane.Dispose();
            }

            _panes.Clear();
        }
    }
}
