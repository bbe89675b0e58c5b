namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// How a disabled <see cref="VectorImage"/> shows it is disabled.
    /// </summary>
    internal enum ImageDisabledModeEnum
    {
        Ghosted = 0,
        Grayed = 1
    }
}
