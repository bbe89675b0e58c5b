/*
 * Queries the user's cases and case folders through the inherited GetAsync and PostAsync, filling
 * ids and filters into RestApiRoutes templates. Only GetCasesOfficeAddin reaches a second service:
 * it first resolves that service's base address for the current user, then maps the DTOs it gets
 * back into CaseInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Model.Cases;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The user's cases: recent ones, a search, the cases a mail belongs to, and a case's folders.
    /// </summary>
    public class CasesService : BaseAuthenticationService, ICasesService
    {
        public CasesService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<IEnumerable<CaseInfo>> GetCases(CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<CaseInfo>>(RestApiRoutes.RecentCases, cancellationToken);
        }

        public Task<IEnumerable<CaseInfo>> GetCases(string filter, CancellationToken cancellationToken)
        {
            // This method passes the filter text into the route template unchanged.
            return GetAsync<IEnumerable<CaseInfo>>(RestApiRoutes.Format(RestApiRoutes.SearchCases, filter), cancellationToken);
        }

        public Task<IEnumerable<CaseInfo>> GetCaseDetection(CaseDetectionParameterInfo caseDetectionParInfo, CancellationToken cancellationToken)
        {
            // Detection is a POST, with the parameter object as the request body.
            return PostAsync<IEnumerable<CaseInfo>>(RestApiRoutes.CaseDetection, caseDetectionParInfo, cancellationToken);
        }

        public Task<IEnumerable<FolderInfo>> GetFolderForCase(int caseID, int folderTipology, CancellationToken cancellationToken)
        {
            // Both numbers fill the template in order, the case id and then the folder tipology,
            // and the call passes useCache: true.
            return GetAsync<IEnumerable<FolderInfo>>(RestApiRoutes.Format(RestApiRoutes.CaseFoldersOfTipology, caseID, folderTipology), cancellationToken, useCache: true);
        }

        public Task<CaseInfo> GetCase(int caseId, CancellationToken cancellationToken)
        {
            return GetAsync<CaseInfo>(RestApiRoutes.Format(RestApiRoutes.Case, caseId), cancellationToken);
        }

        /// <summary>
        /// The search of the Office add-in service, over every case of the user.
        /// </summary>
        public async Task<IEnumerable<CaseInfo>> GetCasesOfficeAddin(string filter, CancellationToken cancellationToken)
        {
            // The base address depends on the signed-in user, so it is resolved on each call
            // before the search is posted.
            string officeAddin = await UriEnvironment.OfficeAddin(CurrentUser(), cancellationToken).ConfigureAwait(false);
            // DateFrom at DateTime.MinValue and DateTo at midnight tomorrow span every date up to
            // the end of today.
            SearchCaseParameterInfo search = new SearchCaseParameterInfo
            {
                SearchValue = filter,
                DateFrom = DateTime.MinValue,
                DateTo = DateTime.Today.AddDays(1)
            };
            WKTotalCountResultDto found = await PostAsync<WKTotalCountResultDto>(RestApiRoutes.Combine(officeAddin, RestApiRoutes.OfficeSearchCases), search, cancellationToken).ConfigureAwait(false);
            // A null answer or null Data gives an empty list, and ToList runs the projection once,
            // here. Description prefers DescriptionLong, Reference is InternalId as text, and a
            // missing cap becomes 0, e.g. CapOnFees null gives 0.
            return (found?.Data ?? Enumerable.Empty<WKCaseDto>()).Select(c => new CaseInfo
            {
                ID = c.Id,
                Name = c.Caption,
                Description = c.DescriptionLong ?? c.Description,
                Reference = c.InternalId.ToString(),
                CapOnFees = c.CapOnFees ?? 0,
                CapOnHours = c.CapOnHours ?? 0
            }).ToList();
        }
    }
}
