namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The steps of the tutorial, in their order.
    /// </summary>
    public enum EnumTutorial
    {
        Welcome,
        Start,
        Filing,
        FilingGeneral
    }
}
