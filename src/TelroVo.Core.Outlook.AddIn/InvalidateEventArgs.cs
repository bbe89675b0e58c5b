using System;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// Asks the ribbon to query a control's callbacks again.
    /// </summary>
    public class InvalidateEventArgs : EventArgs
    {
        public InvalidateEventArgs(string controlID)
        {
            ControlID = controlID;
        }

        public string ControlID { get; }
    }
}
