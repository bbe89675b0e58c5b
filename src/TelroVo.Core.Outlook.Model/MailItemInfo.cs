/*
 * Presents one mail whose main fields come from either of two places: while a MailItemWrappedInfo
 * is attached, subject, bodies, category, priority, sender, recipients, attachments and user
 * properties are read from and written to it; otherwise they live in this object's own fields. The
 * remaining properties are always held here. Attaching, replacing or removing the wrapper copies
 * nothing, so values set in one mode are not seen in the other. GetUniqueID prefers the wrapped
 * item's EntryID and falls back to a generated id kept by this object.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A mail as the add-in works with it. Built from a <see cref="MailItemWrappedInfo"/>, its subject, bodies,
    /// priority, category, sender, recipients, attachments and user properties are those of the wrapper, so later
    /// changes on either side show on both.
    /// </summary>
    public class MailItemInfo
    {
        /// <summary>
        /// Null selects the own backing fields below; non-null routes the delegated properties to
        /// the wrapper.
        /// </summary>
        private MailItemWrappedInfo _wrapped;
        private string _subject;
        private string _body;
        private string _bodyHtml;
        private string _mailCategory;
        private MailPriority _priority;
        private RecipientInfo _from;
        /// <summary>
        /// Start empty so an unwrapped mail returns no null list unless a caller assigns null;
        /// while wrapped they are kept but not read.
        /// </summary>
        private IList<RecipientInfo> _to = new List<RecipientInfo>();
        private IList<RecipientInfo> _cc = new List<RecipientInfo>();
        private IList<RecipientInfo> _bcc = new List<RecipientInfo>();
        private IList<AttachmentsInfo> _attachments = new List<AttachmentsInfo>();
        private IList<Tuple<string, object>> _userProperties = new List<Tuple<string, object>>();
        /// <summary>
        /// Generated on the first GetUniqueID call that finds no EntryID, then reused.
        /// </summary>
        private string _uniqueId;

        /// <summary>
        /// Both constructors give AdditionalInfo a fresh instance, since the wrapping one chains to
        /// this one.
        /// </summary>
        public MailItemInfo()
        {
            AdditionalInfo = new AdditionalInfo();
        }

        public MailItemInfo(MailItemWrappedInfo mailItemWrappedInfo) : this()
        {
            _wrapped = mailItemWrappedInfo;
        }

        /// <summary>
        /// The Outlook mail this mail is; a mail sent is wrapped anew around its copy in Sent Items.
        /// </summary>
        public MailItemWrappedInfo MailItemWrappedInfo
        {
            get { return _wrapped; }
            // No values move on assignment: after setting this to null, Subject returns whatever
            // _subject held before, not the wrapper's last subject.
            set { _wrapped = value; }
        }

        public AdditionalInfo AdditionalInfo { get; set; }

        public string Subject
        {
            get { return _wrapped != null ? _wrapped.Subject : _subject; }
            set
            {
                // Writing while wrapped sets the wrapper's cached Subject directly rather than
                // through SetSubject, so this setter does not call the subject delegate.
                if (_wrapped != null)
                {
                    _wrapped.Subject = value;
                }
                else
                {
                    _subject = value;
                }
            }
        }

        public string Body
        {
            get { return _wrapped != null ? _wrapped.Body : _body; }
            set
            {
                if (_wrapped != null)
                {
                    _wrapped.Body = value;
                }
                else
                {
                    _body = value;
                }
            }
        }

        public string BodyHtml
        {
            get { return _wrapped != null ? _wrapped.BodyHtml : _bodyHtml; }
            set
            {
                if (_wrapped != null)
                {
                    _wrapped.BodyHtml = value;
                }
                else
                {
                    _bodyHtml = value;
                }
            }
        }

        public string MailCategory
        {
            get { return _wrapped != null ? _wrapped.MailCategory : _mailCategory; }
            set
            {
                if (_wrapped != null)
                {
                    _wrapped.MailCategory = value;
                }
                else
                {
                    _mailCategory = value;
                }
            }
        }

        public MailPriority Priority
        {
            get { return _wrapped != null ? _wrapped.Priority : _priority; }
            set
            {
                if (_wrapped != null)
                {
                    _wrapped.Priority = value;
                }
                else
                {
                    _priority = value;
                }
            }
        }

        public RecipientInfo From
        {
            get { return _wrapped != null ? _wrapped.From : _from; }
            set
            {
                if (_wrapped != null)
                {
                    _wrapped.From = value;
                }
                else
                {
                    _from = value;
                }
            }
        }

        public IList<RecipientInfo> TO
        {
            // While wrapped this is the wrapper's live collection, so adding to it changes the
            // wrapper's TO directly.
            get { return _wrapped != null ? _wrapped.TO : _to; }
            // While wrapped, the wrapper's list keeps its identity and takes the new items by
            // copy, and null is ignored; unwrapped, the reference is stored as given, so null
            // makes TO return null.
            set { Assign(ref _to, _wrapped?.TO, value); }
        }

        public IList<RecipientInfo> CC
        {
            get { return _wrapped != null ? _wrapped.CC : _cc; }
            set { Assign(ref _cc, _wrapped?.CC, value); }
        }

        public IList<RecipientInfo> BCC
        {
            get { return _wrapped != null ? _wrapped.BCC : _bcc; }
            set { Assign(ref _bcc, _wrapped?.BCC, value); }
        }

        public IList<AttachmentsInfo> Attachments
        {
            // Maps to the wrapper's AttachmentsInfos collection.
            get { return _wrapped != null ? _wrapped.AttachmentsInfos : _attachments; }
            set { Assign(ref _attachments, _wrapped?.AttachmentsInfos, value); }
        }

        public IList<Tuple<string, object>> UserProperties
        {
            get { return _wrapped != null ? _wrapped.UserProperties : _userProperties; }
            // Writing while wrapped replaces the wrapper's pairs without calling its user-property
            // delegates.
            set { Assign(ref _userProperties, _wrapped?.UserProperties, value); }
        }

        public bool ExternalMail { get; set; }
        public bool IsNewMail { get; set; }
        public FolderType BoxType { get; set; }
        public string EntryId { get; set; }
        public string ParentEntryId { get; set; }
        public string ThreadID { get; set; }
        public string Description { get; set; }
        public byte[] FileData { get; set; }
        public MailSensitivity Sensitivity { get; set; }
        public int CaseID { get; set; }
        public int FolderID { get; set; }
        public int DocumentId { get; set; }
        /// <summary>
        /// Same default as MailItemWrappedInfo.Save.
        /// </summary>
        public MailFormat MailFormat { get; set; } = MailFormat.Msg;
        public MailStoreMode MailStoreMode { get; set; }
        public bool IsFilled { get; set; }
        public bool IsDraft { get; set; }
        public bool NotCheckFollowUp { get; set; }
        public DateTime MailDate { get; set; }

        /// <summary>
        /// The id under which the server knows this mail: that of its Outlook item, which stays the same for it;
        /// for a mail with no Outlook item, one made once.
        /// </summary>
        public string GetUniqueID()
        {
            // The null-conditional makes entryId null when unwrapped; an empty EntryID also falls
            // through to the generated id.
            var entryId = _wrapped?.GetEntryId();
            if (!string.IsNullOrEmpty(entryId))
            {
                return entryId;
            }

            if (string.IsNullOrEmpty(_uniqueId))
            {
                // Format N gives 32 hex digits with no hyphens; later calls return the same id
                // until the wrapped item reports an EntryID, which then wins.
                _uniqueId = Guid.NewGuid().ToString("N");
            }
            return _uniqueId;
        }

        /// <summary>
        /// wrapped is the wrapper's collection, or null with no wrapper, and picks the branch.
        /// Example: while wrapped, mail.TO = mail.TO passes one collection twice and Replace does
        /// nothing.
        /// </summary>
        private static void Assign<T>(ref IList<T> own, ICollection<T> wrapped, IList<T> value)
        {
            if (wrapped != null)
            {
                MailItemWrappedInfo.Replace(wrapped, value);
            }
            else
            {
                own = value;
            }
        }
    }
}
