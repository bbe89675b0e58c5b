namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// How a <see cref="TimeEditor"/> is driven: from its drop-down list, or by stepping through the
    /// list with the buttons beside it.
    /// </summary>
    public enum TimeControlTypeEnum
    {
        Combo = 0,
        Slider = 1
    }
}
