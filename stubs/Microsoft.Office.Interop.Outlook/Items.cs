// Stands in for the Outlook item types (MailItem, AppointmentItem, ContactItem), recipients, attachments and
// the item parts the add-in names, from the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook).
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

        void Display(object Modal);

        void Send();
    }

    public interface MailItem : _MailItem
    {
    }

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

    public interface Recipient
    {
        string Name { get; }

        string Address { get; }

        int Type { get; set; }
    }

    public interface Recipients : System.Collections.IEnumerable
    {
        Recipient Add(string Name);
    }

    public interface Attachment
    {
        string DisplayName { get; }
    }

    public interface Attachments
    {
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

    public interface UserProperties
    {
    }
}
