using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Mail templates, and the compilation of a mail from one, question by question.
    /// </summary>
    public class MailPatternService : BaseAuthenticationService, IMailPatternService
    {
        public MailPatternService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<IEnumerable<TemplateInfo>> GetTemplates(string searchKey, CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<TemplateInfo>>(RestApiRoutes.Format(RestApiRoutes.SearchTemplates, searchKey), cancellationToken);
        }

        public Task<IEnumerable<TemplateInfo>> GetRecentTemplates(CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<TemplateInfo>>(RestApiRoutes.RecentTemplates, cancellationToken);
        }

        /// <summary>
        /// Starts compiling a template for a case; the answer holds the first questions, if any.
        /// </summary>
        public Task<MailItemWizardInfo> CompileDocument(int templateId, int caseId, bool isCommon, CancellationToken cancellationToken)
        {
            MailItemWizardInfo start = new MailItemWizardInfo
            {
                TemplateId = templateId,
                CaseId = caseId,
                IsCommonTempalte = isCommon
            };
            return PostWKAsync<MailItemWizardInfo>(RestApiRoutes.CompileTemplate, start, cancellationToken);
        }

        /// <summary>
        /// Sends the answers of the current step; the answer holds the next questions or the compiled mail.
        /// </summary>
        public Task<MailItemWizardInfo> CompileDocument(MailItemWizardInfo mailItem, CancellationToken cancellationToken)
        {
            return PostWKAsync<MailItemWizardInfo>(RestApiRoutes.CompileTemplateAnswers, mailItem, cancellationToken);
        }
    }
}
