/*
 * Five address roles: To, CC, BCC, Contact and Email.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum RecipientTypeInfo
    {
        To,
        CC,
        BCC,
        Contact,
        Email
    }
}
