using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// An exception nobody caught; a subscriber sets TrySuppress when it has dealt with it.
    /// </summary>
    public class GlobalExceptionWatcherCaughtEventArgs : EventArgs
    {
        public GlobalExceptionWatcherCaughtEventArgs(System.Exception error, bool? isFatal)
        {
            Error = error;
            IsFatal = isFatal;
        }

        public System.Exception Error { get; }

        public bool? IsFatal { get; }

        public bool TrySuppress { get; set; }
    }
}
