// Stands in for the Outlook item types (MailItem, AppointmentItem, ContactItem, TaskItem), recipients, attachments, user
// properties and the item parts the add-in names, from the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook).
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _MailItem
    {
        string EntryID { get; }

        string Subject { get; set; }

        string Body { get; set; }

        string HTMLBody { get; set; }

        string SenderName { get; }

        string SenderEmailAddress { get; }

        bool Sent { get; }

        DateTime ReceivedTime { get; }

        DateTime LastModificationTime { get; }

        Recipients Recipients { get; }

        OlImportance Importance { get; set; }

        string Categories { get; set; }

        string SentOnBehalfOfName { get; set; }

        Attachments Attachments { get; }

        UserProperties UserProperties { get; }

        void Display(object Modal);

        void Save();

        void SaveAs(string Path, object Type);

        void Send();
    }

    public interface MailItem : _MailItem
    {
    }

    /// <summary>
    /// The appointment, contact and task items have no members here, unlike Outlook's, so code can
    /// only test for these types or cast to them.
    /// </summary>
    public interface _AppointmentItem
    {
    }

    public interface AppointmentItem : _AppointmentItem
    {
    }

    public interface _ContactItem
    {
    }

    public interface ContactItem : _ContactItem
    {
    }

    public interface _TaskItem
    {
    }

    public interface TaskItem : _TaskItem
    {
    }

    public interface Recipient
    {
        string Name { get; }

        string Address { get; }

        int Type { get; set; }
    }

    /// <summary>
    /// Only Add and enumeration are here; Outlook's Recipients also has Count, Item and ResolveAll.
    /// </summary>
    public interface Recipients : System.Collections.IEnumerable
    {
        Recipient Add(string Name);
    }

    public interface Attachment
    {
        string DisplayName { get; }

        string FileName { get; }

        void SaveAsFile(string Path);
    }

    public interface Attachments : System.Collections.IEnumerable
    {
        int Count { get; }

        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface AttachmentSelection : System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface Actions
    {
    }

    public interface FormDescription
    {
    }

    public interface ItemProperties
    {
    }

    public interface Links
    {
    }

    public interface PropertyAccessor
    {
    }

    public interface UserProperty
    {
        string Name { get; }

        object Value { get; set; }
    }

    public interface UserProperties : System.Collections.IEnumerable
    {
        int Count { get; }

        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat);

        UserProperty Find(string Name, object Custom);

        void Remove(int Index);
    }
}
