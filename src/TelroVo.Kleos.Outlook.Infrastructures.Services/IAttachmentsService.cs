/*
 * Contract for a case's documents: listing them with an optional text filter, which defaults to
 * empty, downloading one as a stream, and getting a PDF of a Word document by its id.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IAttachmentsService
    {
        Task<IEnumerable<AttachmentsInfo>> GetAttachments(int caseID, CancellationToken cancellationToken, string filter = "");
        Task<Stream> GetAttachment(int docID, CancellationToken cancellationToken);
        Task<Stream> ConvertToPDF(int? wordDocId, CancellationToken cancellationToken);
    }
}
