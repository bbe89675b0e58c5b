namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The envelope the REST API wraps its answers in.
    /// </summary>
    public class WKResponse<T>
    {
        public bool IsSuccess { get; set; }
        public T Content { get; set; }
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }
    }
}
