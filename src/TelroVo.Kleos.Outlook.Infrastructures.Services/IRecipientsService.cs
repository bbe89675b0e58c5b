/*
 * Contract for finding mail recipients, either those of a case by its id or those matching a text
 * filter.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IRecipientsService
    {
        Task<IEnumerable<RecipientInfo>> GetRecipients(int caseID, CancellationToken cancellationToken);
        Task<IEnumerable<RecipientInfo>> GetRecipients(string filterRecipients, CancellationToken cancellationToken);
    }
}
