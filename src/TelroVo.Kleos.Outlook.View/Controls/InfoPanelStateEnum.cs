namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// What an <see cref="InfoPanel"/> tells: information, a success, a warning or an error.
    /// </summary>
    public enum InfoPanelStateEnum
    {
        Info,
        Positive,
        Inconclusive,
        Negative
    }
}
