/*
 * Mirrors a mail item through delegates supplied at construction: each Set, Save, Send or window
 * method calls its delegate and, where the delegate returns a value, keeps that value in the
 * matching property. Changes reported from Outlook come back through MailChanged and
 * UserPropertiesChanged, which read the named property again and update the cached field or
 * collection. The recipient, attachment and user property collections are created once and never
 * swapped, so MailItemInfo can hand them out as live lists while Replace changes their contents in
 * place. Every effect on the real item goes through a delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A live Outlook mail seen through callbacks: the add-in passes one callback per operation on the real item,
    /// and this class keeps the values read back from it.
    /// </summary>
    public class MailItemWrappedInfo
    {
        /// <summary>
        /// Returns the path of the saved file, which Save stores in Path.
        /// </summary>
        private readonly Func<MailFormat, bool, string> _save;
        private readonly Action<RecipientInfo> _addRecipient;
        private readonly Action<RecipientInfo> _setSender;
        /// <summary>
        /// Subject, body, priority and category delegates take the new value and return the one to
        /// keep, which may differ from the argument.
        /// </summary>
        private readonly Func<string, string> _subject;
        private readonly Func<string, string> _body;
        private readonly Func<string> _bodyHtml;
        /// <summary>
        /// Reads an item property by name, such as "Body", "EntryID" or those handled by
        /// MailChanged; callers treat a result of the wrong type as null or ignore it.
        /// </summary>
        private readonly Func<string, object> _readProperty;
        private readonly Func<MailPriority, MailPriority> _priority;
        private readonly Action<string> _attachmentChanged;
        private readonly Func<AttachmentsInfo, string> _saveAttachmentOnDisk;
        private readonly Func<string> _threadId;
        /// <summary>
        /// Gets the MailItemInfo and the after-send continuation; SendMail itself never calls the
        /// continuation.
        /// </summary>
        private readonly Action<MailItemInfo, Func<MailItemInfo, Task<bool>>> _send;
        private readonly Func<string, object> _readUserProperty;
        private readonly Action<MailItemInfo> _afterSend;
        private readonly Action<Exception, MailItemInfo> _sendError;
        private readonly Func<string, string> _category;
        private readonly Action<string, string, string> _convertWordToPdf;
        private readonly Action<InspectorCloseOption> _closeInspector;
        private readonly Action<MailItemInfo> _showDetached;
        private readonly Action<bool> _showHidePanel;
        private readonly Action<string, string> _newPreparedEmail;
        private readonly Action _clearUserProperties;
        /// <summary>
        /// Backs UserProperties as (name, value) pairs; UserPropertiesChanged removes the first
        /// pair with a name before adding, while Replace copies pairs in as given.
        /// </summary>
        private readonly ObservableCollection<Tuple<string, object>> _userProperties = new ObservableCollection<Tuple<string, object>>();

        /// <summary>
        /// Stores each delegate as given; none is checked for null, so a missing one throws only
        /// when the method that uses it runs.
        /// </summary>
        public MailItemWrappedInfo(
            Func<MailFormat, bool, string> save,
            Action<RecipientInfo> addRecipient,
            Action<RecipientInfo> setSender,
            Func<string, string> subject,
            Func<string, string> body,
            Func<string> bodyHtml,
            Func<string, object> readProperty,
            Func<MailPriority, MailPriority> priority,
            Action<string> attachmentChanged,
            Func<AttachmentsInfo, string> saveAttachmentOnDisk,
            Func<string> threadId,
            Action<MailItemInfo, Func<MailItemInfo, Task<bool>>> send,
            Func<string, object> readUserProperty,
            Action<MailItemInfo> afterSend,
            Action<Exception, MailItemInfo> sendError,
            Func<string, string> category,
            Action<string, string, string> convertWordToPdf,
            Action<InspectorCloseOption> closeInspector,
            Action<MailItemInfo> showDetached,
            Action<bool> showHidePanel,
            Action<string, string> newPreparedEmail,
            Action clearUserProperties)
        {
            _save = save;
            _addRecipient = addRecipient;
            _setSender = setSender;
            _subject = subject;
            _body = body;
            _bodyHtml = bodyHtml;
            _readProperty = readProperty;
            _priority = priority;
            _attachmentChanged = attachmentChanged;
            _saveAttachmentOnDisk = saveAttachmentOnDisk;
            _threadId = threadId;
            _send = send;
            _readUserProperty = readUserProperty;
            _afterSend = afterSend;
            _sendError = sendError;
            _category = category;
            _convertWordToPdf = convertWordToPdf;
            _closeInspector = closeInspector;
            _showDetached = showDetached;
            _showHidePanel = showHidePanel;
            _newPreparedEmail = newPreparedEmail;
            _clearUserProperties = clearUserProperties;
        }

        /// <summary>
        /// Internal setters let MailItemInfo write these cached values directly; such writes skip
        /// the delegates.
        /// </summary>
        public string Subject { get; internal set; }
        public string Body { get; internal set; }
        public string BodyHtml { get; internal set; }
        /// <summary>
        /// Set only by Save, from the delegate's result, or by SetPath, which stores a path as
        /// given.
        /// </summary>
        public string Path { get; private set; }
        public string MailCategory { get; internal set; }
        public MailPriority Priority { get; internal set; }
        public RecipientInfo From { get; internal set; }
        /// <summary>
        /// Get-only and created once, so references held elsewhere stay valid; contents change
        /// through Add, Remove and Replace.
        /// </summary>
        public ObservableCollection<RecipientInfo> TO { get; } = new ObservableCollection<RecipientInfo>();
        public ObservableCollection<RecipientInfo> CC { get; } = new ObservableCollection<RecipientInfo>();
        public ObservableCollection<RecipientInfo> BCC { get; } = new ObservableCollection<RecipientInfo>();
        public ObservableCollection<AttachmentsInfo> AttachmentsInfos { get; } = new ObservableCollection<AttachmentsInfo>();

        public IList<Tuple<string, object>> UserProperties
        {
            get { return _userProperties; }
        }

        /// <summary>
        /// The delegate runs first, so if it throws From keeps its old value; From is set to the
        /// argument, not to a value read back.
        /// </summary>
        public void SetSender(RecipientInfo sender)
        {
            _setSender(sender);
            From = sender;
        }

        /// <summary>
        /// Delegate first, then the local list chosen by recipient.Type; the same recipient added
        /// twice appears twice.
        /// </summary>
        public void AddRecipient(RecipientInfo recipient)
        {
            _addRecipient(recipient);
            RecipientsOf(recipient.Type).Add(recipient);
        }

        public void SetSubject(string subject)
        {
            Subject = _subject(subject);
        }

        public void SetBody(string body)
        {
            Body = _body(body);
        }

        /// <summary>
        /// Calls the body delegate twice: first with text, whose result is returned, then through
        /// SetBody with the full body read back as "Body", so Body ends as the delegate's answer to
        /// that second call.
        /// </summary>
        public string AddBody(string text)
        {
            string result = _body(text);
            SetBody(_readProperty("Body") as string);
            return result;
        }

        /// <summary>
        /// Takes no input: the delegate supplies the HTML body, cached here, whereas AddBodyHtml
        /// returns it without caching.
        /// </summary>
        public void SetBodyHtml()
        {
            BodyHtml = _bodyHtml();
        }

        public string AddBodyHtml()
        {
            return _bodyHtml();
        }

        public void SetPriority(MailPriority priority)
        {
            Priority = _priority(priority);
        }

        public void SetMailCategory(string category)
        {
            MailCategory = _category(category);
        }

        public void SetPath(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Saves the mail to a file of the given format and keeps the path of that file.
        /// </summary>
        public void Save(MailFormat format = MailFormat.Msg, bool isDraft = false)
        {
            // Path is replaced by whatever the delegate returns, null included.
            Path = _save(format, isDraft);
        }

        public void AttachmentChanged(string path)
        {
            _attachmentChanged(path);
        }

        /// <summary>
        /// Changes only the local list, not the item; Contains uses AttachmentsInfo's equality,
        /// which there is instance identity.
        /// </summary>
        public void TrackAttachment(AttachmentsInfo attachment)
        {
            if (!AttachmentsInfos.Contains(attachment))
            {
                AttachmentsInfos.Add(attachment);
            }
        }

        /// <summary>
        /// Removing an attachment not in the list does nothing and does not throw.
        /// </summary>
        public void RemoveAttachment(AttachmentsInfo attachment)
        {
            AttachmentsInfos.Remove(attachment);
        }

        public void SetAttachments(IEnumerable<AttachmentsInfo> attachments)
        {
            // A null sequence leaves the list as it is; see Replace.
            Replace(AttachmentsInfos, attachments);
        }

        public string SaveAttachmentOnDisk(AttachmentsInfo attachment)
        {
            return _saveAttachmentOnDisk(attachment);
        }

        public void ConvertWordToPdf(string wordPath, string pdfPath, string attachmentPath)
        {
            _convertWordToPdf(wordPath, pdfPath, attachmentPath);
        }

        public string GetThreadId()
        {
            return _threadId();
        }

        /// <summary>
        /// The id Outlook keeps for the mail's item.
        /// </summary>
        public string GetEntryId()
        {
            // Null when the read value is not a string; MailItemInfo.GetUniqueID then uses its own
            // id.
            return _readProperty("EntryID") as string;
        }

        /// <summary>
        /// Sends the mail; onMailSent runs once it has gone. A failure goes to the send-error callback.
        /// </summary>
        public Task SendMail(MailItemInfo mailItem, Func<MailItemInfo, Task<bool>> onMailSent)
        {
            // Only exceptions thrown while the delegate runs are caught; they go to the error
            // delegate and are not rethrown. The returned task is already complete, so awaiting it
            // does not wait for work the delegate starts later.
            try
            {
                _send(mailItem, onMailSent);
            }
            catch (Exception ex)
            {
                _sendError(ex, mailItem);
            }
            return Task.FromResult(0);
        }

        public void ExecuteActionAfterSend(MailItemInfo mailItem)
        {
            _afterSend(mailItem);
        }

        public void CloseActiveInspector(InspectorCloseOption option)
        {
            _closeInspector(option);
        }

        public void ShowDetachedWindow(MailItemInfo mailItem)
        {
            _showDetached(mailItem);
        }

        public void ShowHidePanelAddin(bool visible)
        {
            _showHidePanel(visible);
        }

        public void NewPreparedEmail(string body, string subject)
        {
            _newPreparedEmail(body, subject);
        }

        public void ClearUserProperties()
        {
            // The delegate runs first; if it throws, the local list is not cleared.
            _clearUserProperties();
            _userProperties.Clear();
        }

        /// <summary>
        /// Reads again the mail property that Outlook reports as changed; other names are ignored.
        /// </summary>
        public void MailChanged(string propertyName)
        {
            // Names match case-sensitively, so "subject" is ignored; HTMLBody and BodyHtml both
            // update BodyHtml, read under the name received. From and MailCategory are not
            // refreshed here.
            switch (propertyName)
            {
                case "Subject":
                    Subject = _readProperty(propertyName) as string;
                    break;
                case "Body":
                    Body = _readProperty(propertyName) as string;
                    break;
                case "HTMLBody":
                case "BodyHtml":
                    BodyHtml = _readProperty(propertyName) as string;
                    break;
                case "Importance":
                    // If the value read is not a MailPriority, Priority keeps its old value.
                    if (_readProperty(propertyName) is MailPriority priority)
                    {
                        Priority = priority;
                    }
                    break;
                case "To":
                    // If the read value is not a sequence of RecipientInfo, the cast yields null
                    // and Replace leaves the list unchanged.
                    Replace(TO, _readProperty(propertyName) as IEnumerable<RecipientInfo>);
                    break;
                case "CC":
                    Replace(CC, _readProperty(propertyName) as IEnumerable<RecipientInfo>);
                    break;
                case "BCC":
                    Replace(BCC, _readProperty(propertyName) as IEnumerable<RecipientInfo>);
                    break;
                case "Attachments":
                    Replace(AttachmentsInfos, _readProperty(propertyName) as IEnumerable<AttachmentsInfo>);
                    break;
            }
        }

        /// <summary>
        /// Reads again the user property that Outlook reports as changed.
        /// </summary>
        public Task UserPropertiesChanged(string propertyName)
        {
            // Example: with [(A,1),(B,2)], a change of A to 5 gives [(B,2),(A,5)], so the changed
            // pair moves to the end; if A reads back null it is only removed. The name match is
            // ordinal and case-sensitive.
            object value = _readUserProperty(propertyName);
            Tuple<string, object> current = _userProperties.FirstOrDefault(p => p.Item1 == propertyName);
            if (current != null)
            {
                _userProperties.Remove(current);
            }
            if (value != null)
            {
                _userProperties.Add(Tuple.Create(propertyName, value));
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Any type other than CC or BCC, including values with no case here, maps to TO.
        /// </summary>
        internal ObservableCollection<RecipientInfo> RecipientsOf(RecipientTypeInfo type)
        {
            switch (type)
            {
                case RecipientTypeInfo.CC:
                    return CC;
                case RecipientTypeInfo.BCC:
                    return BCC;
                default:
                    return TO;
            }
        }

        /// <summary>
        /// Null items leave target unchanged, so an empty sequence is needed to clear it. Passing
        /// target itself does nothing, since clearing would empty the source too.
        /// </summary>
        internal static void Replace<T>(ICollection<T> target, IEnumerable<T> items)
        {
            if (items == null || ReferenceEquals(target, items))
            {
                return;
            }
            // Copied before Clear so items may be a lazy query over target: Replace(TO, TO.Where(r
            // => r != x)) keeps every recipient but x instead of ending empty.
            List<T> copy = items.ToList();
            target.Clear();
            foreach (T item in copy)
            {
                target.Add(item);
            }
        }
    }
}
