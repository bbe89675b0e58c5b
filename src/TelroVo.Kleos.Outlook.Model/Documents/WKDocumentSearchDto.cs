/*
 * Describes a document search within one case. The folder, page and page size are nullable and
 * stay null when unset. Text to match and sort conditions round it out.
 */
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Model.Documents
{
    public class WKDocumentSearchDto
    {
        public int CaseId { get; set; }
        public int? FolderId { get; set; }
        public string SearchValue { get; set; }
        public int? Page { get; set; }
        public int? PageSize { get; set; }
        public List<WKSortCondition> SortConditions { get; set; }
    }
}
