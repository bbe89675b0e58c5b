/*
 * Wraps one Outlook mail item for the add-in's pages, reading and changing it through the Outlook
 * object model. Thread ids go through ThreadIDManager, searched first in the HTML body and then in
 * the plain body. Each save of the mail or of an attachment goes to a new folder under the temp
 * path. Page-facing values (RecipientInfo, AttachmentsInfo, System.Net MailPriority, property
 * names) are mapped to and from Outlook's enums by the private switches at the end, and the
 * setters return the value read back from the mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailPriority = System.Net.Mail.MailPriority;
using Microsoft.Office.Interop.Outlook;
using TelroVo.Core.DocumentHelper.Mail;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    /// <summary>
    /// Reads and writes what the add-in keeps in a mail: the thread id that ties it to its conversation, and the
    /// parts the pages change (recipients, subject, body, attachments, user properties), and saves it to a file.
    /// </summary>
    internal class MailHelper
    {
        /// <summary>
        /// Each save makes a new guid-named folder under this temp subfolder, so two mails or
        /// attachments with the same name never overwrite each other.
        /// </summary>
        private const string FilesFolder = "Kleos";

        /// <summary>
        /// Set once by the constructor; GetThreadID answers null when it is null, while the other
        /// members use it directly.
        /// </summary>
        private readonly MailItem _mail;

        public MailHelper(MailItem mail)
        {
            _mail = mail;
        }

        internal string GetThreadID()
        {
            if (_mail == null)
            {
                return null;
            }

            // GetThreadID looks in the raw HTML body and then in the tag-stripped HTML body; the
            // plain-text body is searched only when both fail.
            var threadId = ThreadIDManager.GetThreadID(_mail.HTMLBody);
            return string.IsNullOrEmpty(threadId) ? ThreadIDManager.FindThreadID(_mail.Body) : threadId;
        }

        /// <summary>
        /// The mail's thread id, written into the mail first when it has none.
        /// </summary>
        internal string EnsureThreadID()
        {
            var threadId = GetThreadID();
            if (threadId == null)
            {
                // Neither body has a marker at this point, so SetThreadID finds none in the HTML
                // body, creates a new id into threadId and appends it after a blank line; the
                // plain body is not touched.
                _mail.HTMLBody = ThreadIDManager.SetThreadID(ref threadId, _mail.HTMLBody);
            }

            return threadId;
        }

        /// <summary>
        /// Saves the mail to a new file of the format given (Outlook writes no .eml: that is saved as .msg), a
        /// draft being saved in Outlook first; returns the file's path.
        /// </summary>
        internal string Save(MailFormat format, bool isDraft)
        {
            if (isDraft)
            {
                _mail.Save();
            }

            // "N" formats the guid as 32 hex digits without hyphens, giving a folder name that is
            // new on each call.
            var folder = Path.Combine(Path.GetTempPath(), FilesFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // A subject of "Re: Q1/Q2" gives "Re_ Q1_Q2.msg" for any format other than Html or
            // Text, since Extension and SaveAsType map the same three cases.
            var path = Path.Combine(folder, FileName(_mail.Subject) + Extension(format));
            _mail.SaveAs(path, SaveAsType(format));
            return path;
        }

        internal void AddRecipient(RecipientInfo recipient)
        {
            // Uses the address when there is one and falls back to the display name otherwise; the
            // type is then set from the page's type, and anything other than CC or BCC becomes To.
            var added = _mail.Recipients.Add(string.IsNullOrEmpty(recipient.Email) ? recipient.Name : recipient.Email);
            added.Type = (int)RecipientType(recipient.Type);
        }

        internal void SetSender(RecipientInfo sender)
        {
            // A null sender sets the on-behalf-of name to null.
            _mail.SentOnBehalfOfName = sender?.Email;
        }

        internal string SetSubject(string subject)
        {
            _mail.Subject = subject;
            // Returns the value read back from the mail rather than the argument.
            return _mail.Subject;
        }

        /// <summary>
        /// Puts the text at the top of the body, unless the body already begins with it; returns the body.
        /// </summary>
        internal string AddBody(string text)
        {
            var body = _mail.Body ?? string.Empty;
            // Keeps repeated calls from stacking the text. With body "Hi" and text "Ref: ", the
            // first call gives "Ref: Hi"; a second call finds the body already starting with the
            // text and changes nothing. Null or empty text changes nothing.
            if (!string.IsNullOrEmpty(text) && !body.StartsWith(text, StringComparison.Ordinal))
            {
                _mail.Body = text + body;
            }

            return _mail.Body;
        }

        internal MailPriority SetPriority(MailPriority priority)
        {
            // High and Low map across; Normal and any other value become olImportanceNormal.
            _mail.Importance = priority == MailPriority.High ? OlImportance.olImportanceHigh
                : priority == MailPriority.Low ? OlImportance.olImportanceLow : OlImportance.olImportanceNormal;
            return GetPriority();
        }

        internal MailPriority GetPriority()
        {
            switch (_mail.Importance)
            {
                case OlImportance.olImportanceHigh:
                    return MailPriority.High;
                case OlImportance.olImportanceLow:
                    return MailPriority.Low;
                default:
                    return MailPriority.Normal;
            }
        }

        internal string SetCategory(string category)
        {
            _mail.Categories = category;
            return _mail.Categories;
        }

        internal void AddAttachment(string path)
        {
            // Type.Missing leaves the attachment type and position at the defaults of the optional
            // parameters; the file's own name becomes the display name.
            _mail.Attachments.Add(path, Type.Missing, Type.Missing, Path.GetFileName(path));
        }

        /// <summary>
        /// Writes the mail's attachment of that name to a file; returns the file's path, or null when the mail
        /// has no such attachment.
        /// </summary>
        internal string SaveAttachment(AttachmentsInfo attachment)
        {
            // The first attachment whose file name or display name equals the page's name,
            // compared ordinally, is the one saved.
            var found = _mail.Attachments.Cast<Attachment>().FirstOrDefault(a => a.FileName == attachment.Name || a.DisplayName == attachment.Name);
            if (found == null)
            {
                return null;
            }

            var folder = Path.Combine(Path.GetTempPath(), FilesFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The file keeps the attachment's own file name, cleaned by FileName, not the name the
            // page asked for.
            var path = Path.Combine(folder, FileName(found.FileName));
            found.SaveAsFile(path);
            return path;
        }

        internal IEnumerable<RecipientInfo> GetRecipients(OlMailRecipientType type)
        {
            // ToList reads the recipients now, so enumerating the result later does not go back to
            // the COM collection; every entry carries the requested type.
            return _mail.Recipients.Cast<Recipient>().Where(r => (OlMailRecipientType)r.Type == type)
                .Select(r => new RecipientInfo { Name = r.Name, Email = r.Address, Type = RecipientTypeInfoOf(type) }).ToList();
        }

        internal IEnumerable<AttachmentsInfo> GetAttachments()
        {
            return _mail.Attachments.Cast<Attachment>()
                .Select(a => new AttachmentsInfo { Name = a.FileName, Type = Path.GetExtension(a.FileName).TrimStart('.') }).ToList();
        }

        /// <summary>
        /// The mail's property of that name, as the pages know it.
        /// </summary>
        internal object ReadProperty(string name)
        {
            // Names are matched exactly and case-sensitively. "HTMLBody" and "BodyHtml" both read
            // the HTML body, and an unknown name gives null rather than an error.
            switch (name)
            {
                case "Subject":
                    return _mail.Subject;
                case "Body":
                    return _mail.Body;
                case "HTMLBody":
                case "BodyHtml":
                    return _mail.HTMLBody;
                case "Importance":
                    return GetPriority();
                case "To":
                    return GetRecipients(OlMailRecipientType.olTo);
                case "CC":
                    return GetRecipients(OlMailRecipientType.olCC);
                case "BCC":
                    return GetRecipients(OlMailRecipientType.olBCC);
                case "Attachments":
                    return GetAttachments();
                case "EntryID":
                    return _mail.EntryID;
                default:
                    return null;
            }
        }

        internal IEnumerable<string> UserPropertyNames()
        {
            return _mail.UserProperties.Cast<UserProperty>().Select(p => p.Name).ToList();
        }

        internal object ReadUserProperty(string name)
        {
            // Null when no property of that name exists.
            return _mail.UserProperties.Find(name, true)?.Value;
        }

        /// <summary>
        /// Sets the user property of that name (as text), or removes it when the value is null.
        /// </summary>
        internal void WriteUserProperty(string name, object value)
        {
            // A null value removes the property when it is present and does nothing otherwise. Any
            // other value is stored as its ToString text, and a text-typed property is added when
            // none exists, so 42 is stored as "42".
            var property = _mail.UserProperties.Find(name, true);
            if (value == null)
            {
                if (property != null)
                {
                    RemoveUserProperty(name);
                }

                return;
            }

            (property ?? _mail.UserProperties.Add(name, OlUserPropertyType.olText, false, Type.Missing)).Value = value.ToString();
        }

        internal void ClearUserProperties()
        {
            // UserProperties is indexed from 1; removing the first entry until the count reaches
            // zero empties the collection without skipping entries as the indexes shift.
            while (_mail.UserProperties.Count > 0)
            {
                _mail.UserProperties.Remove(1);
            }
        }

        private void RemoveUserProperty(string name)
        {
            // index follows the foreach order from 1 so that Remove hits the matched entry.
            // Returning right after Remove stops the loop before it goes on over the changed
            // collection, so only the first property of that name is removed.
            var index = 1;
            foreach (UserProperty property in _mail.UserProperties)
            {
                if (property.Name == name)
                {
                    _mail.UserProperties.Remove(index);
                    return;
                }

                index++;
            }
        }

        private static OlMailRecipientType RecipientType(RecipientTypeInfo type)
        {
            switch (type)
            {
                case RecipientTypeInfo.CC:
                    return OlMailRecipientType.olCC;
                case RecipientTypeInfo.BCC:
                    return OlMailRecipientType.olBCC;
                default:
                    return OlMailRecipientType.olTo;
            }
        }

        private static RecipientTypeInfo RecipientTypeInfoOf(OlMailRecipientType type)
        {
            switch (type)
            {
                case OlMailRecipientType.olCC:
                    return RecipientTypeInfo.CC;
                case OlMailRecipientType.olBCC:
                    return RecipientTypeInfo.BCC;
                default:
                    return RecipientTypeInfo.To;
            }
        }

        private static OlSaveAsType SaveAsType(MailFormat format)
        {
            switch (format)
            {
                case MailFormat.Html:
                    return OlSaveAsType.olHTML;
                case MailFormat.Text:
                    return OlSaveAsType.olTXT;
                default:
                    return OlSaveAsType.olMSGUnicode;
            }
        }

        private static string Extension(MailFormat format)
        {
            switch (format)
            {
                case MailFormat.Html:
                    return ".html";
                case MailFormat.Text:
                    return ".txt";
                default:
                    return ".msg";
            }
        }

        private static string FileName(string name)
        {
            // Null, empty or all-blank names become "mail"; otherwise the trimmed name has each
            // character that Path.GetInvalidFileNameChars lists replaced by '_'.
            var fileName = string.IsNullOrWhiteSpace(name) ? "mail" : name.Trim();
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(invalid, '_');
            }

            return fileName;
        }
    }
}
