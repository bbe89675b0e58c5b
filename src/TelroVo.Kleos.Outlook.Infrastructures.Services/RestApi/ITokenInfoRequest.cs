/*
 * Fields of a token-endpoint request; the snake_case names double as form field keys when
 * LoginService builds the token request.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public interface ITokenInfoRequest
    {
        string grant_type { get; set; }
        string username { get; set; }
        string password { get; set; }
        string client_id { get; set; }
        string client_secret { get; set; }
        string scope { get; set; }
        string refresh_token { get; set; }
        ClientType client_type { get; set; }
    }
}
