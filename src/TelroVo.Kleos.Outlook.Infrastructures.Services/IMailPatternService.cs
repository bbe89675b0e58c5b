/*
 * Contract for mail templates: searching them by key, listing the recent ones, and compiling a
 * template into mail wizard data, either from template and case ids with a common flag or from
 * wizard data that is already filled in.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IMailPatternService
    {
        Task<IEnumerable<TemplateInfo>> GetTemplates(string searchKey, CancellationToken cancellationToken);
        Task<IEnumerable<TemplateInfo>> GetRecentTemplates(CancellationToken cancellationToken);
        Task<MailItemWizardInfo> CompileDocument(int templateId, int caseId, bool isCommon, CancellationToken cancellationToken);
        Task<MailItemWizardInfo> CompileDocument(MailItemWizardInfo mailItem, CancellationToken cancellationToken);
    }
}
