namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// The login state kept between sessions.
    /// </summary>
    public class LoginPersisterState
    {
        public bool AutoLogin { get; set; }
        public bool HasAuthorizionForDocuments { get; set; }
        public string SiteCode { get; set; }
        public int UserId { get; set; }
        public WkContext User { get; set; }
    }
}
