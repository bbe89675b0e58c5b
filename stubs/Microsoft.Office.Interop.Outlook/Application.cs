// Stands in for Outlook's Application and NameSpace objects of the Outlook primary interop assembly
// (Microsoft.Office.Interop.Outlook): the members the add-in calls and the ItemSend event it handles, with
// the stores and folders it reaches through them.
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public interface _Application
    {
        Inspectors Inspectors { get; }

        NameSpace Session { get; }

        Explorer ActiveExplorer();

        object CreateItem(OlItemType ItemType);
    }

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    public interface _NameSpace
    {
        Recipient CurrentUser { get; }

        Stores Stores { get; }

        object GetItemFromID(string EntryIDItem, object EntryIDStore);
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface Stores : System.Collections.IEnumerable
    {
    }

    public interface _Store
    {
        MAPIFolder GetRootFolder();

        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface Store : _Store
    {
    }

    public interface MAPIFolder
    {
        string Name { get; }

        string EntryID { get; }

        Items Items { get; }

        Folders Folders { get; }
    }

    public interface Folders : System.Collections.IEnumerable
    {
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public interface _Items : System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    public interface Items : _Items, ItemsEvents_Event
    {
    }
}
