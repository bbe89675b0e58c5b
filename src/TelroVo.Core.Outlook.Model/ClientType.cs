/*
 * Kinds of client; None, the zero value, is the default.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum ClientType
    {
        None,
        Desktop,
        OutlookDesktop
    }
}
