namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// The server's answer to a login.
    /// </summary>
    public class LoggedUser
    {
        public WkContext Content { get; set; }
        public bool IsSuccess { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
