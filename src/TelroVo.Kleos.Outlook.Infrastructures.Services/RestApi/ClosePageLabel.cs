namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The texts of the page the browser shows once the sign-in is done.
    /// </summary>
    public class ClosePageLabel
    {
        public string Title { get; set; }
        public string TitlePage { get; set; }
        public string Message { get; set; }
    }
}
