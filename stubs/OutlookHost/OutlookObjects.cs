// Stands in for Outlook's own objects behind the interop interfaces: an in-memory Application with its
// NameSpace, one store (Inbox, Sent Items), the main window (Explorer) and its Selection, item windows
// (Inspectors) and mails, raising the events Outlook raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    internal sealed class HostApplication : Application
    {
        private ApplicationEvents_11_ItemSendEventHandler _itemSend;

        public HostApplication(HostNameSpace session, HostExplorer explorer)
        {
            Session = session;
            Explorer = explorer;
        }

        event ApplicationEvents_11_ItemSendEventHandler ApplicationEvents_11_Event.ItemSend
        {
            add { _itemSend += value; }
            remove { _itemSend -= value; }
        }

        public HostExplorer Explorer { get; }

        public HostInspectors HostInspectors { get; } = new HostInspectors();

        public Inspectors Inspectors => HostInspectors;

        public NameSpace Session { get; }

        public int Handlers => (_itemSend?.GetInvocationList().Length ?? 0) + Explorer.Handlers + HostInspectors.Handlers
            + ((HostNameSpace)Session).Handlers;

        public Explorer ActiveExplorer()
        {
            return Explorer;
        }

        public object CreateItem(OlItemType ItemType)
        {
            return new HostMailItem(this, ((HostNameSpace)Session).CurrentUser.Name, ((HostNameSpace)Session).CurrentUser.Address, string.Empty, string.Empty, false);
        }

        /// <summary>
        /// Sends as Outlook does: ItemSend first (a handler may cancel), then the mail goes to Sent Items.
        /// </summary>
        public bool Send(HostMailItem mail)
        {
            var cancel = false;
            _itemSend?.Invoke(mail, ref cancel);
            if (!cancel)
            {
                mail.MarkSent();
                ((HostNameSpace)Session).SentItems.HostItems.Add(mail);
                HostInspectors.Cast<HostInspector>().FirstOrDefault(i => i.CurrentItem == mail)?.Close(OlInspectorClose.olDiscard);
            }

            return !cancel;
        }
    }

    internal sealed class HostNameSpace : NameSpace
    {
        private readonly HostStore _store;

        public HostNameSpace(HostRecipient currentUser)
        {
            CurrentUser = currentUser;
            _store = new HostStore();
        }

        public Recipient CurrentUser { get; }

        public Stores Stores => new HostStores(_store);

        public HostFolder Inbox => _store.Inbox;

        public HostFolder SentItems => _store.SentItems;

        public int Handlers => _store.SentItems.HostItems.Handlers;

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            return Inbox.HostItems.Concat(SentItems.HostItems).FirstOrDefault(m => m.EntryID == EntryIDItem);
        }
    }

    internal sealed class HostStores : Stores
    {
        private readonly Store[] _stores;

        public HostStores(params Store[] stores)
        {
            _stores = stores;
        }

        public IEnumerator GetEnumerator()
        {
            return _stores.GetEnumerator();
        }
    }

    internal sealed class HostStore : Store
    {
        private readonly HostFolder _root = new HostFolder("Mailbox");

        public HostStore()
        {
            Inbox = _root.AddFolder("Inbox");
            SentItems = _root.AddFolder("Sent Items");
        }

        public HostFolder Inbox { get; }

        public HostFolder SentItems { get; }

        public MAPIFolder GetRootFolder()
        {
            return _root;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderInbox:
                    return Inbox;
                case OlDefaultFolders.olFolderSentMail:
                    return SentItems;
                default:
                    throw new System.Runtime.InteropServices.COMException("The store has no such default folder.");
            }
        }
    }

    internal sealed class HostFolder : MAPIFolder, Folders
    {
        private readonly List<HostFolder> _folders = new List<HostFolder>();

        public HostFolder(string name)
        {
            Name = name;
            EntryID = "folder:" + name;
        }

        public string Name { get; }

        public string EntryID { get; }

        public HostItems HostItems { get; } = new HostItems();

        public Items Items => HostItems;

        public Folders Folders => this;

        public HostFolder AddFolder(string name)
        {
            var folder = new HostFolder(name);
            _folders.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return _folders.GetEnumerator();
        }
    }

    internal sealed class HostItems : Items, IEnumerable<HostMailItem>
    {
        private readonly List<HostMailItem> _items = new List<HostMailItem>();
        private ItemsEvents_ItemAddEventHandler _itemAdd;

        public event ItemsEvents_ItemAddEventHandler ItemAdd
        {
            add { _itemAdd += value; }
            remove { _itemAdd -= value; }
        }

        public int Count => _items.Count;

        public int Handlers => _itemAdd?.GetInvocationList().Length ?? 0;

        public void Add(HostMailItem mail)
        {
            _items.Add(mail);
            _itemAdd?.Invoke(mail);
        }

        public IEnumerator<HostMailItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal sealed class HostExplorer : Explorer
    {
        private ExplorerEvents_10_SelectionChangeEventHandler _selectionChange;
        private ExplorerEvents_10_CloseEventHandler _close;
        private ExplorerEvents_10_InlineResponseEventHandler _inlineResponse;
        private ExplorerEvents_10_InlineResponseCloseEventHandler _inlineResponseClose;
        private HostSelection _selection = new HostSelection();

        public HostExplorer(HostFolder currentFolder)
        {
            CurrentFolder = currentFolder;
        }

        event ExplorerEvents_10_SelectionChangeEventHandler ExplorerEvents_10_Event.SelectionChange
        {
            add { _selectionChange += value; }
            remove { _selectionChange -= value; }
        }

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        event ExplorerEvents_10_InlineResponseEventHandler ExplorerEvents_10_Event.InlineResponse
        {
            add { _inlineResponse += value; }
            remove { _inlineResponse -= value; }
        }

        event ExplorerEvents_10_InlineResponseCloseEventHandler ExplorerEvents_10_Event.InlineResponseClose
        {
            add { _inlineResponseClose += value; }
            remove { _inlineResponseClose -= value; }
        }

        public Selection Selection => _selection;

        public AttachmentSelection AttachmentSelection => null;

        public NavigationPane NavigationPane => null;

        public MAPIFolder CurrentFolder { get; }

        public object ActiveInlineResponse => null;

        public int Handlers => (_selectionChange?.GetInvocationList().Length ?? 0) + (_close?.GetInvocationList().Length ?? 0)
            + (_inlineResponse?.GetInvocationList().Length ?? 0) + (_inlineResponseClose?.GetInvocationList().Length ?? 0);

        public void Select(params HostMailItem[] mails)
        {
            _selection = new HostSelection(mails);
            _selectionChange?.Invoke();
        }

        public void Close()
        {
            _close?.Invoke();
        }
    }

    internal sealed class HostSelection : Selection
    {
        private readonly object[] _items;

        public HostSelection(params object[] items)
        {
            _items = items;
        }

        public int Count => _items.Length;

        public object this[object Index] => _items[(int)Index - 1];

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    internal sealed class HostInspectors : Inspectors
    {
        private readonly List<HostInspector> _inspectors = new List<HostInspector>();
        private InspectorsEvents_NewInspectorEventHandler _newInspector;

        public event InspectorsEvents_NewInspectorEventHandler NewInspector
        {
            add { _newInspector += value; }
            remove { _newInspector -= value; }
        }

        public int Handlers => (_newInspector?.GetInvocationList().Length ?? 0) + _inspectors.Sum(i => i.Handlers);

        public void Open(HostInspector inspector)
        {
            _inspectors.Add(inspector);
            _newInspector?.Invoke(inspector);
        }

        public void Remove(HostInspector inspector)
        {
            _inspectors.Remove(inspector);
        }

        public IEnumerator GetEnumerator()
        {
            return _inspectors.GetEnumerator();
        }
    }

    internal sealed class HostInspector : Inspector
    {
        private readonly HostInspectors _owner;
        private InspectorEvents_10_CloseEventHandler _close;
        private InspectorEvents_10_ActivateEventHandler _activate;

        public HostInspector(HostInspectors owner, HostMailItem mail)
        {
            _owner = owner;
            CurrentItem = mail;
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate
        {
            add { _activate += value; }
            remove { _activate -= value; }
        }

        public object CurrentItem { get; }

        public AttachmentSelection AttachmentSelection => null;

        public int Handlers => (_close?.GetInvocationList().Length ?? 0) + (_activate?.GetInvocationList().Length ?? 0);

        public void Close(OlInspectorClose SaveMode)
        {
            _close?.Invoke();
            _owner.Remove(this);
        }
    }

    internal sealed class HostMailItem : MailItem
    {
        private static int _lastId;
        private readonly HostApplication _application;
        private readonly HostRecipients _recipients = new HostRecipients();

        public HostMailItem(HostApplication application, string senderName, string senderAddress, string subject, string body, bool sent)
        {
            _application = application;
            SenderName = senderName;
            SenderEmailAddress = senderAddress;
            Subject = subject;
            Body = body;
            Sent = sent;
            EntryID = sent ? NewEntryId() : null;
            ReceivedTime = DateTime.Now;
            LastModificationTime = DateTime.Now;
        }

        public string EntryID { get; private set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string HTMLBody
        {
            get { return "<html><body>" + System.Net.WebUtility.HtmlEncode(Body) + "</body></html>"; }
            set { Body = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, "<[^>]*>", string.Empty)); }
        }

        public string SenderName { get; }

        public string SenderEmailAddress { get; }

        public bool Sent { get; private set; }

        public DateTime ReceivedTime { get; }

        public DateTime LastModificationTime { get; }

        public Recipients Recipients => _recipients;

        public void Display(object Modal)
        {
            _application.HostInspectors.Open(new HostInspector(_application.HostInspectors, this));
        }

        public void Send()
        {
            _application.Send(this);
        }

        public void MarkSent()
        {
            Sent = true;
            EntryID = NewEntryId();
        }

        private static string NewEntryId()
        {
            return "entry:" + ++_lastId;
        }
    }

    internal sealed class HostRecipient : Recipient
    {
        public HostRecipient(string name, string address, OlMailRecipientType type)
        {
            Name = name;
            Address = address;
            Type = (int)type;
        }

        public string Name { get; }

        public string Address { get; }

        public int Type { get; set; }
    }

    internal sealed class HostRecipients : Recipients
    {
        private readonly List<Recipient> _recipients = new List<Recipient>();

        public Recipient Add(string Name)
        {
            var address = Name;
            var start = Name.IndexOf('<');
            if (start >= 0)
            {
                address = Name.Substring(start + 1).TrimEnd('>', ' ');
                Name = Name.Substring(0, start).Trim();
            }

            var recipient = new HostRecipient(Name, address, OlMailRecipientType.olTo);
            _recipients.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return _recipients.GetEnumerator();
        }
    }
}
