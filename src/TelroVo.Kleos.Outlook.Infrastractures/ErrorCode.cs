/*
 * Result codes: zero for success, HTTP status values 400 to 403, and custom codes from 1001.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public enum ErrorCode
    {
        SUCCESS = 0,
        BAD_REQUEST = 400,
        UNAUTHORIZED = 401,
        FORBIDDEN = 403,
        AuthenticationFailed = 1001,
        AccessDeniedTrusted = 1002,
        UserIsNotLogged = 1003
    }
}
