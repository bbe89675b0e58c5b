/*
 * Reads a case's documents through the REST API. GetAttachments posts a search to the Office
 * add-in service and maps each result to an AttachmentsInfo. GetAttachment and ConvertToPDF
 * download file content as streams through the base service. None of these calls uses the cache,
 * so every call reaches the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Model.Documents;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The documents of a case: the search of the Office add-in service, downloads and PDF conversions.
    /// </summary>
    public class AttachmentsService : BaseAuthenticationService, IAttachmentsService
    {
        /// <summary>
        /// Only page 1 is requested, so a search returns at most 200 documents, the most recently
        /// changed ones.
        /// </summary>
        private const int PageSize = 200;
        private const string AcceptLanguageHeader = "Accept-Language";

        /// <summary>
        /// May be null; in that case no Accept-Language header is sent.
        /// </summary>
        private readonly IAddinApplication _addinApplication;

        public AttachmentsService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment, IAddinApplication addinApplication)
            : base(statePersister, restUriEnvironment)
        {
            _addinApplication = addinApplication;
        }

        /// <summary>
        /// The documents of a case matching the filter, the last changed first; their typologies come in the add-in's language.
        /// </summary>
        public async Task<IEnumerable<AttachmentsInfo>> GetAttachments(int caseID, CancellationToken cancellationToken, string filter = "")
        {
            // CurrentUser throws AuthException here, before any request, when no user is signed
            // in.
            string officeAddin = await UriEnvironment.OfficeAddin(CurrentUser(), cancellationToken).ConfigureAwait(false);
            // The search sorts by LastModifiedDate, descending; an empty filter is sent as an
            // empty SearchValue.
            WKDocumentSearchDto search = new WKDocumentSearchDto
            {
                CaseId = caseID,
                SearchValue = filter,
                Page = 1,
                PageSize = PageSize,
                SortConditions = new List<WKSortCondition>
                {
                    new WKSortCondition { PropertyName = nameof(WKDocumentSearchResultDto.LastModifiedDate), Order = WKSortOrder.Descending }
                }
            };
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The culture's name, for example "it-IT", is the header value; the invariant culture
            // has an empty name, so it sends no header.
            string language = _addinApplication?.CultureInfo?.Name;
            if (!string.IsNullOrEmpty(language))
            {
                headers[AcceptLanguageHeader] = language;
            }
            // A plain POST, not PostWKAsync: the answer is read directly as the paged result. The
            // base service copies these headers and adds the context and bearer headers to the
            // copy.
            WKPagedResultDto<WKDocumentSearchResultDto> found = await PostAsync<WKPagedResultDto<WKDocumentSearchResultDto>>(
                RestApiRoutes.Combine(officeAddin, RestApiRoutes.OfficeSearchDocuments), search, cancellationToken, headers).ConfigureAwait(false);
            // A null answer or null Items gives an empty list. A missing FolderID becomes 0, and a
            // missing LastModifiedDate falls back to CreationDate. ToList builds the list at once,
            // so the caller does not receive a lazy query.
            return (found?.Items ?? new List<WKDocumentSearchResultDto>()).Select(d => new AttachmentsInfo
            {
                ID = d.DocId,
                CaseID = caseID,
                FolderID = d.FolderID ?? 0,
                Name = d.DocName,
                Description = d.DocDescription,
                Type = d.DocExt,
                Tipology = d.TypologyString,
                Size = d.DocSize,
                LastModified = d.LastModifiedDate ?? d.CreationDate
            }).ToList();
        }

        public Task<Stream> GetAttachment(int docID, CancellationToken cancellationToken)
        {
            // The route template is filled with the document id; the caller disposes the returned
            // stream.
            return GetStreamAsync(RestApiRoutes.Format(RestApiRoutes.DocumentContent, docID), cancellationToken);
        }

        /// <summary>
        /// The PDF the server makes of a Word document.
        /// </summary>
        public Task<Stream> ConvertToPDF(int? wordDocId, CancellationToken cancellationToken)
        {
            // The method is not async, so a null id throws at the call itself and not inside the
            // returned task.
            if (wordDocId == null)
            {
                throw new ArgumentNullException(nameof(wordDocId));
            }
            return GetStreamAsync(RestApiRoutes.Format(RestApiRoutes.DocumentPdf, wordDocId.Value), cancellationToken);
        }
    }
}
