/*
 * Forwards uncaught exceptions from WinForms threads and from the application domain to the single
 * static event GlobalExceptionCaught, wrapped in the same argument type. Watch and UnWatch add and
 * remove both handlers together; each Watch call adds them once more, so pair each Watch with one
 * UnWatch.
 */
using System;
using System.Threading;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// Reports the exceptions that reach the top of a WinForms thread or of the application domain.
    /// </summary>
    public static class GlobalExceptionWatcher
    {
        public static event GlobalExceptionWatcherCaughtEventHandler GlobalExceptionCaught;

        public static void Watch()
        {
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        public static void UnWatch()
        {
            System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            GlobalExceptionCaught?.Invoke(sender, new GlobalExceptionWatcherCaughtEventArgs(e.Exception, false));
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, in which case Error is null; IsTerminating
            // tells whether the process will end.
            GlobalExceptionCaught?.Invoke(sender, new GlobalExceptionWatcherCaughtEventArgs(e.ExceptionObject as System.Exception, e.IsTerminating));
        }
    }
}
