using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The fields of a request to the token endpoint, named as OAuth names them.
    /// </summary>
    public class TokenInfoRequest : ITokenInfoRequest
    {
        public string grant_type { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string scope { get; set; }
        public string refresh_token { get; set; }
        public ClientType client_type { get; set; }
    }
}
