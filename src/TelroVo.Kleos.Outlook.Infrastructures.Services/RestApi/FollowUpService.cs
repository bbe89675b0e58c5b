/*
 * Lists the follow-up actions and a document's follow-ups, both with useCache: true, and saves
 * follow-up data. A save removes the entry named GetDocumentFollowUps once the post returns. The
 * call carries only that method name and no document id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Follow-ups set on filed documents.
    /// </summary>
    public class FollowUpService : BaseAuthenticationService, IFollowUpService
    {
        public FollowUpService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<IEnumerable<FollowUpAction>> GetActions(CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<FollowUpAction>>(RestApiRoutes.FollowUpActions, cancellationToken, useCache: true);
        }

        public async Task<bool> SetFollowData(FollowUpData data, CancellationToken cancellationToken)
        {
            // If the post throws, the removal below is skipped.
            bool saved = await PostWKAsync<bool>(RestApiRoutes.FollowUps, data, cancellationToken).ConfigureAwait(false);
            RemoveEntryFromChache(nameof(GetDocumentFollowUps));
            return saved;
        }

        public Task<IEnumerable<FollowUpData>> GetDocumentFollowUps(int docID, CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<FollowUpData>>(RestApiRoutes.Format(RestApiRoutes.DocumentFollowUps, docID), cancellationToken, useCache: true);
        }
    }
}
