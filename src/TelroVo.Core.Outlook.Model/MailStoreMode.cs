/*
 * Three modes of storing mail: AddIn, MailFile and Document.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum MailStoreMode
    {
        AddIn,
        MailFile,
        Document
    }
}
