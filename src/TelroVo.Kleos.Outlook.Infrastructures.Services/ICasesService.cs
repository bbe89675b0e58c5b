/*
 * Contract for reading cases: all of them; those matching a filter, in two variants, one of them
 * for the Office add-in; those detected from given parameters; one case by id; and the folders of
 * a case for a given folder typology number.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface ICasesService
    {
        Task<IEnumerable<CaseInfo>> GetCases(CancellationToken cancellationToken);
        Task<IEnumerable<CaseInfo>> GetCases(string filter, CancellationToken cancellationToken);
        Task<IEnumerable<CaseInfo>> GetCaseDetection(CaseDetectionParameterInfo caseDetectionParInfo, CancellationToken cancellationToken);
        Task<IEnumerable<FolderInfo>> GetFolderForCase(int caseID, int folderTipology, CancellationToken cancellationToken);
        Task<CaseInfo> GetCase(int caseId, CancellationToken cancellationToken);
        Task<IEnumerable<CaseInfo>> GetCasesOfficeAddin(string filter, CancellationToken cancellationToken);
    }
}
