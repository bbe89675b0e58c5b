/*
 * Formats for saving a mail; Save and MailItemInfo default to Msg.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum MailFormat
    {
        Html,
        Msg,
        Eml,
        Text
    }
}
