/*
 * Carries a case search: the text to match and a range from DateFrom to DateTo.
 */
using System;

namespace TelroVo.Kleos.Outlook.Model.Cases
{
    public class SearchCaseParameterInfo
    {
        public string SearchValue { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }
}
