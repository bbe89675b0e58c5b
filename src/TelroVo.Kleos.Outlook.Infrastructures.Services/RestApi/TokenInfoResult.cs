namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// A token as kept for a user; <see cref="expires_in"/> is the moment it expires, in Unix milliseconds.
    /// </summary>
    public class TokenInfoResult
    {
        public string access_token { get; set; }
        public long expires_in { get; set; }
        public string refresh_token { get; set; }
        public string token_type { get; set; }
        public string id_token { get; set; }
    }
}
