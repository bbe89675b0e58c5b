// Stands in for Outlook's own objects behind the interop interfaces: an in-memory Application with its
// NameSpace, one store (Inbox, Sent Items), the main window (Explorer) and its Selection, item windows
// (Inspectors) and mails with their attachments and user properties, raising the events Outlook raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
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
            // ItemType is ignored: every call gives an unsent mail with the current user as
            // sender, whereas Outlook creates an item of the requested kind.
            return new HostMailItem(this, Session.CurrentUser.Name, Session.CurrentUser.Address, string.Empty, string.Empty, false);
        }

        /// <summary>
        /// Sends as Outlook does: ItemSend first (a handler may cancel), then the mail's window closes, the item
        /// moves on (any use of it fails from then on) and Sent Items gets a copy of it, of its own entry id.
        /// </summary>
        public bool Send(HostMailItem mail)
        {
            var cancel = false;
            _itemSend?.Invoke(mail, ref cancel);
            if (!cancel)
            {
                HostInspectors.Cast<HostInspector>().FirstOrDefault(i => i.CurrentItem == mail)?.Close(OlInspectorClose.olDiscard);
                // The copy joins Sent Items, firing its ItemAdd, within this call; Outlook files
                // the sent copy later, after the mail has gone out.
                var copy = mail.SentCopy();
                mail.Moved = true;
                ((HostNameSpace)Session).SentItems.HostItems.Add(copy);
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
            // Only Inbox and Sent Items are searched, EntryIDStore is ignored, and an unknown id
            // gives null, whereas Outlook throws a COMException.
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
                // Any other folder kind throws here, while Outlook's stores also give Drafts,
                // Calendar, Contacts and the rest.
                default:
                    throw new COMException("The store has no such default folder.");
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

        /// <summary>
        /// There is no navigation pane here: reading it gives null, so subscribing to ModuleSwitch
        /// fails, unlike Outlook's main window, which has one.
        /// </summary>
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

        /// <summary>
        /// SaveMode is ignored: the item is neither saved nor prompted for, and only the Close
        /// event fires before the window leaves the list; Outlook saves for olSave.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            _close?.Invoke();
            _owner.Remove(this);
        }
    }

    /// <summary>
    /// A mail. Once sent it has moved on, as in Outlook: every use of it fails ("moved or deleted").
    /// </summary>
    internal sealed class HostMailItem : MailItem
    {
        private static int _lastId;
        private readonly HostApplication _application;
        private readonly HostRecipients _recipients = new HostRecipients();
        private readonly Attachments _attachments = new HostAttachments();
        private readonly UserProperties _userProperties = new HostUserProperties();
        private readonly string _senderName;
        private readonly string _senderEmailAddress;
        private readonly DateTime _receivedTime;
        private string _entryId;
        private string _subject;
        private string _body;
        private bool _sent;
        private DateTime _lastModificationTime;
        private OlImportance _importance;
        private string _categories;
        private string _sentOnBehalfOfName;

        public HostMailItem(HostApplication application, string senderName, string senderAddress, string subject, string body, bool sent)
        {
            _application = application;
            _senderName = senderName;
            _senderEmailAddress = senderAddress;
            _subject = subject;
            _body = body;
            _sent = sent;
            _entryId = sent ? NewEntryId() : null;
            _receivedTime = DateTime.Now;
            _lastModificationTime = DateTime.Now;
            _importance = OlImportance.olImportanceNormal;
        }

        public bool Moved { get; set; }

        public string EntryID => Live._entryId;

        public string Subject { get => Live._subject; set => Live._subject = value; }

        public string Body { get => Live._body; set => Live._body = value; }

        /// <summary>
        /// HTML is not kept: the getter wraps the HTML-encoded Body and the setter strips tags and
        /// decodes. Setting "&lt;b&gt;A &amp;amp; B&lt;/b&gt;" leaves Body "A &amp; B" and HTMLBody
        /// "&lt;html&gt;&lt;body&gt;A &amp;amp; B&lt;/body&gt;&lt;/html&gt;"; Outlook keeps the
        /// HTML as given.
        /// </summary>
        public string HTMLBody
        {
            get { return "<html><body>" + System.Net.WebUtility.HtmlEncode(Body) + "</body></html>"; }
            set { Body = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, "<[^>]*>", string.Empty)); }
        }

        public string SenderName => Live._senderName;

        public string SenderEmailAddress => Live._senderEmailAddress;

        public bool Sent => Live._sent;

        public DateTime ReceivedTime => Live._receivedTime;

        public DateTime LastModificationTime => Live._lastModificationTime;

        public Recipients Recipients => Live._recipients;

        public OlImportance Importance { get => Live._importance; set => Live._importance = value; }

        public string Categories { get => Live._categories; set => Live._categories = value; }

        public string SentOnBehalfOfName { get => Live._sentOnBehalfOfName; set => Live._sentOnBehalfOfName = value; }

        public Attachments Attachments => Live._attachments;

        public UserProperties UserProperties => Live._userProperties;

        private HostMailItem Live => Moved ? throw new COMException("The item has been moved or deleted.") : this;

        public void Display(object Modal)
        {
            _application.HostInspectors.Open(new HostInspector(_application.HostInspectors, Live));
        }

        /// <summary>
        /// Keeps the mail in its store: a new mail gets its entry id.
        /// </summary>
        public void Save()
        {
            // A new mail gets an entry id but joins no folder, so GetItemFromID cannot find it;
            // Outlook files a saved new mail in Drafts.
            Live._entryId = _entryId ?? NewEntryId();
            _lastModificationTime = DateTime.Now;
        }

        /// <summary>
        /// Writes the mail to a file: the body for text, the HTML body for HTML, and for the other types (which
        /// this stand-in does not encode) the headers and the body as text.
        /// </summary>
        public void SaveAs(string Path, object Type)
        {
            // A Type given as a plain number, such as 0, is not an OlSaveAsType value here, so it
            // falls to the header-and-body text; Outlook reads the number as the format.
            switch (Type is OlSaveAsType type ? type : OlSaveAsType.olMSG)
            {
                case OlSaveAsType.olTXT:
                    File.WriteAllText(Path, Body);
                    break;
                case OlSaveAsType.olHTML:
                    File.WriteAllText(Path, HTMLBody);
                    break;
                default:
                    File.WriteAllText(Path, "From: " + SenderName + " <" + SenderEmailAddress + ">" + System.Environment.NewLine
                        + "Subject: " + Subject + System.Environment.NewLine + System.Environment.NewLine + Body);
                    break;
            }
        }

        public void Send()
        {
            _application.Send(Live);
        }

        /// <summary>
        /// The mail as it is kept in Sent Items: sent, with its own entry id, the same sender, subject, body (and
        /// so thread id) and recipients.
        /// </summary>
        public HostMailItem SentCopy()
        {
            var copy = new HostMailItem(_application, SenderName, SenderEmailAddress, Subject, Body, true);
            foreach (Recipient recipient in Recipients)
            {
                copy.Recipients.Add(recipient.Name + " <" + recipient.Address + ">").Type = recipient.Type;
            }

            return copy;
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
            // Outlook resolves the string against its address books; here it is only split, so "A
            // <a@b>" gives Name "A" and Address "a@b", and a string without '<' serves as both.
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

    internal sealed class HostAttachment : Attachment
    {
        /// <summary>
        /// Only the path is kept, and SaveAsFile copies from it at that time, so a file changed or
        /// deleted after Add comes out changed or missing; Outlook copies the content when it is
        /// attached.
        /// </summary>
        private readonly string _source;

        public HostAttachment(string source, string displayName)
        {
            _source = source;
            FileName = System.IO.Path.GetFileName(source);
            DisplayName = displayName ?? FileName;
        }

        public string DisplayName { get; }

        public string FileName { get; }

        public void SaveAsFile(string Path)
        {
            File.Copy(_source, Path, true);
        }
    }

    /// <summary>
    /// A mail's attachments: each added file is kept where it is and copied out on SaveAsFile.
    /// </summary>
    internal sealed class HostAttachments : Attachments
    {
        private readonly List<Attachment> _attachments = new List<Attachment>();

        public int Count => _attachments.Count;

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            var attachment = new HostAttachment((string)Source, DisplayName as string);
            _attachments.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return _attachments.GetEnumerator();
        }
    }

    internal sealed class HostUserProperty : UserProperty
    {
        public HostUserProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public object Value { get; set; }
    }

    /// <summary>
    /// A mail's user properties, by name; Remove takes a 1-based index, as Outlook's collections do.
    /// </summary>
    internal sealed class HostUserProperties : UserProperties
    {
        private readonly List<UserProperty> _properties = new List<UserProperty>();

        public int Count => _properties.Count;

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            var property = new HostUserProperty(Name);
            _properties.Add(property);
            return property;
        }

        public UserProperty Find(string Name, object Custom)
        {
            return _properties.FirstOrDefault(p => p.Name == Name);
        }

        public void Remove(int Index)
        {
            _properties.RemoveAt(Index - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }
}
