namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// The outcome of a server call that returns no data.
    /// </summary>
    public class ResultService
    {
        public bool IsSuccess { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
