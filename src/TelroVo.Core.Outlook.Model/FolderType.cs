/*
 * The two mail boxes; Inbox, the zero value, is the default.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum FolderType
    {
        Inbox,
        Sent
    }
}
