/*
 * Contract for follow-ups: the available follow-up actions, setting follow-up data with a bool
 * result, and the follow-ups recorded for a document id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IFollowUpService
    {
        Task<IEnumerable<FollowUpAction>> GetActions(CancellationToken cancellationToken);
        Task<bool> SetFollowData(FollowUpData data, CancellationToken cancellationToken);
        Task<IEnumerable<FollowUpData>> GetDocumentFollowUps(int docID, CancellationToken cancellationToken);
    }
}
