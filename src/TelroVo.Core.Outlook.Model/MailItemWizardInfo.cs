using System;
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// The state of a mail compiled from a template, step by step.
    /// </summary>
    public class MailItemWizardInfo
    {
        public Guid OperationGuid { get; set; }
        public Guid CompilationGuid { get; set; }
        public bool Terminated { get; set; }
        public bool Succeded { get; set; }
        public string OutFileExt { get; set; }
        public int CaseId { get; set; }
        public int TemplateId { get; set; }
        public bool IsCommonTempalte { get; set; }
        public IList<TemplateRequestInfo> TemplateInfoRequests { get; set; }
        public MailItemInfo MailItemInfo { get; set; }
    }
}
