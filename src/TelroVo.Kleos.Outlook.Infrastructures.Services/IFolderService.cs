/*
 * Contract for folders: the default ones, those of a case, and saving a folder into a case, which
 * returns an int.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IFolderService
    {
        Task<IEnumerable<FolderInfo>> GetDefaultFolders(CancellationToken cancellationToken);
        Task<IEnumerable<FolderInfo>> GetFoldersByCaseID(int caseID, CancellationToken cancellationToken);
        Task<int> SaveFolder(int caseID, FolderInfo folder, CancellationToken cancellationToken);
    }
}
