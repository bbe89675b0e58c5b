namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// Where an <see cref="InfoPanel"/> stands: a message inside a page, or a banner across it.
    /// </summary>
    public enum InfoPanelContextEnum
    {
        Message,
        Banner
    }
}
