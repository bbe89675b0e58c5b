namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// Something that shows one view model at a time.
    /// </summary>
    public interface IFrame
    {
        IViewModel Content { get; set; }
        void NavigateToStart(NavigationMode mode = NavigationMode.Overwrite);
    }
}
