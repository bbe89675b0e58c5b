/*
 * Signature of GlobalExceptionWatcher.GlobalExceptionCaught: a sender and the caught exception's
 * arguments.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public delegate void GlobalExceptionWatcherCaughtEventHandler(object sender, GlobalExceptionWatcherCaughtEventArgs e);
}
