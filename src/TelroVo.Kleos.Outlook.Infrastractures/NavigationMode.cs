/*
 * Navigation modes as bit flags; New is zero, so it sets no bit and HasFlag(New) is always true.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    [Flags]
    public enum NavigationMode
    {
        New = 0,
        Back = 1,
        Forward = 2,
        Refresh = 4,
        Push = 8,
        Default = 16,
        Overwrite = 32,
        DoNotNavigate = 64
    }
}
