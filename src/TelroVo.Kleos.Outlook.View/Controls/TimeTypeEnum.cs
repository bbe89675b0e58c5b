namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// What a <see cref="TimeEditor"/> edits: a time of day, a duration (both as hours and minutes) or
    /// hours with decimals.
    /// </summary>
    public enum TimeTypeEnum
    {
        Time = 0,
        Duration = 1,
        Decimal = 2
    }
}
