/*
 * Declares the Win32 SetForegroundWindow call from user32.dll, which returns true when the window
 * came to the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
