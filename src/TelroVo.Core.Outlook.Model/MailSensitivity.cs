/*
 * Four sensitivity levels for a mail item, starting from Normal.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum MailSensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential
    }
}
