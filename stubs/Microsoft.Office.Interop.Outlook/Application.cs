// Stands in for Outlook's Application and NameSpace objects of the Outlook primary interop assembly
// (Microsoft.Office.Interop.Outlook): the members the add-in calls and the ItemSend event it handles.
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

        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);

        object GetItemFromID(string EntryIDItem, object EntryIDStore);
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface _Stores : System.Collections.IEnumerable
    {
        int Count { get; }

        Store this[object Index] { get; }
    }

    public interface Stores : _Stores
    {
    }

    public interface _Store
    {
        string DisplayName { get; }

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

    public interface _Folders : System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface Folders : _Folders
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
