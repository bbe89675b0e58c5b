/*
 * Fetches recipients from the REST API through the inherited GetAsync, either the parties of a
 * case by its ID or the results of an address-book search by filter text, with each route built by
 * RestApiRoutes.Format.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The people a mail can be sent to: the parties of a case, or a search in the address book.
    /// </summary>
    public class RecipientsService : BaseAuthenticationService, IRecipientsService
    {
        public RecipientsService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<IEnumerable<RecipientInfo>> GetRecipients(int caseID, CancellationToken cancellationToken)
        {
            // Only this overload asks GetAsync to cache its result.
            return GetAsync<IEnumerable<RecipientInfo>>(RestApiRoutes.Format(RestApiRoutes.CaseRecipients, caseID), cancellationToken, useCache: true);
        }

        public Task<IEnumerable<RecipientInfo>> GetRecipients(string filterRecipients, CancellationToken cancellationToken)
        {
            // The filter goes to Format as given, with no check here for null or empty text.
            return GetAsync<IEnumerable<RecipientInfo>>(RestApiRoutes.Format(RestApiRoutes.SearchRecipients, filterRecipients), cancellationToken);
        }
    }
}
