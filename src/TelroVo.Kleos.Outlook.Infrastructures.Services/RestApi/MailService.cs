/*
 * Uploads a mail or a document file together with its metadata to the REST API, and asks whether a
 * mail is already filed. For a mail, MailFile first picks or makes the file on disk. It either
 * saves the wrapped Outlook item in the mail's format or writes the raw bytes to a temporary file.
 * StoreMailMessage then builds an EmailInfo from the mail, taking the extension from that file,
 * and posts both. Documents are posted as given, with the file path carried by the AttachmentsInfo
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Files mails and documents into a case.
    /// </summary>
    public class MailService : BaseAuthenticationService, IMailService
    {
        public MailService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        /// <summary>
        /// Uploads the mail, saved in its format, into its case and folder; returns the id of the filed document.
        /// </summary>
        public async Task<int> StoreMailMessage(MailItemInfo mailItem, CancellationToken cancellationToken)
        {
            // Runs before any file is saved or written, so if it throws, nothing is put on disk
            // and nothing is posted.
            CurrentUser();
            // The file is chosen before EmailInfo is built because FileExtension comes from its
            // path: a temporary file gets its extension from Extension, and a wrapped item's path
            // keeps whatever extension it has.
            string path = MailFile(mailItem);
            EmailInfo info = new EmailInfo
            {
                CaseID = mailItem.CaseID,
                FolderID = mailItem.FolderID,
                DocumentId = mailItem.DocumentId,
                UniqueID = mailItem.GetUniqueID(),
                ThreadID = mailItem.ThreadID,
                Subject = mailItem.Subject,
                Description = mailItem.Description,
                From = mailItem.From?.Email,
                To = Addresses(mailItem.TO),
                CC = Addresses(mailItem.CC),
                BCC = Addresses(mailItem.BCC),
                MailDate = mailItem.MailDate,
                IsDraft = mailItem.IsDraft,
                IsNewMail = mailItem.IsNewMail,
                MailStoreMode = mailItem.MailStoreMode,
                FileExtension = Path.GetExtension(path)
            };
            WKResponse<int> response = await PostFileAsync<WKResponse<int>, EmailInfo>(RestApiRoutes.Mails, path, info, cancellationToken).ConfigureAwait(false);
            return ContentOf(response);
        }

        /// <summary>
        /// Uploads a document (its file is at <see cref="AttachmentsInfo.Path"/>) into its case and folder.
        /// </summary>
        public async Task<bool> StoreDocument(AttachmentsInfo dto, CancellationToken cancellationToken)
        {
            // The same path is both the uploaded file and, inside dto, part of the metadata posted
            // with it.
            WKResponse<bool> response = await PostFileAsync<WKResponse<bool>, AttachmentsInfo>(RestApiRoutes.Documents, dto.Path, dto, cancellationToken).ConfigureAwait(false);
            return ContentOf(response);
        }

        public Task<bool> CheckMailAlreadySaved(string emailUniqueID, CancellationToken cancellationToken)
        {
            // RestApiRoutes.Format escapes the id, so characters such as & or = in it stay inside
            // the one query parameter.
            return GetAsync<bool>(RestApiRoutes.Format(RestApiRoutes.MailSaved, emailUniqueID), cancellationToken);
        }

        /// <summary>
        /// The file to upload: the Outlook mail saved in the mail's format, or else its data written to a temporary file.
        /// </summary>
        private static string MailFile(MailItemInfo mailItem)
        {
            // A wrapped Outlook item wins over FileData; it is saved again on every call, and
            // IsDraft is passed to that save.
            if (mailItem.MailItemWrappedInfo != null)
            {
                mailItem.MailItemWrappedInfo.Save(mailItem.MailFormat, mailItem.IsDraft);
                return mailItem.MailItemWrappedInfo.Path;
            }
            if (mailItem.FileData == null)
            {
                throw new InvalidOperationException("The mail has no content to file.");
            }
            // The N format gives 32 hex digits with no dashes, so each temporary name is new;
            // MailFormat.Eml, for instance, gives a name ending in .eml.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Extension(mailItem.MailFormat));
            File.WriteAllBytes(path, mailItem.FileData);
            return path;
        }

        private static string Extension(MailFormat format)
        {
            switch (format)
            {
                case MailFormat.Eml:
                    return ".eml";
                case MailFormat.Html:
                    return ".html";
                case MailFormat.Text:
                    return ".txt";
                default:
                    // Every format not listed above falls back to .msg.
                    return ".msg";
            }
        }

        private static string Addresses(IEnumerable<RecipientInfo> recipients)
        {
            // A null list gives null, an empty list gives an empty string, and two recipients give
            // their emails joined as first;second with no spaces.
            return recipients == null ? null : string.Join(";", recipients.Select(r => r.Email));
        }
    }
}
