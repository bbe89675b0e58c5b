/*
 * Reads a case's folders and the default folder tree, both with useCache: true, and saves a
 * folder. After a save it calls RemoveEntryFromChache with the name GetFoldersByCaseID, dropping
 * the entry kept under that name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The folders of a case and the default folder tree.
    /// </summary>
    public class FolderService : BaseAuthenticationService, IFolderService
    {
        public FolderService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<IEnumerable<FolderInfo>> GetDefaultFolders(CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<FolderInfo>>(RestApiRoutes.DefaultFolders, cancellationToken, useCache: true);
        }

        public Task<IEnumerable<FolderInfo>> GetFoldersByCaseID(int caseID, CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<FolderInfo>>(RestApiRoutes.Format(RestApiRoutes.CaseFolders, caseID), cancellationToken, useCache: true);
        }

        /// <summary>
        /// Creates or renames a folder of the case; returns its id.
        /// </summary>
        public async Task<int> SaveFolder(int caseID, FolderInfo folder, CancellationToken cancellationToken)
        {
            // The save posts to the same route GetFoldersByCaseID reads; the entry is removed only
            // after the post succeeds, so a failed save leaves it in place.
            int id = await PostWKAsync<int>(RestApiRoutes.Format(RestApiRoutes.CaseFolders, caseID), folder, cancellationToken).ConfigureAwait(false);
            RemoveEntryFromChache(nameof(GetFoldersByCaseID));
            return id;
        }
    }
}
