/*
 * Pairs a set of cases with TotalCount, which is kept apart from Data's own length.
 */
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Model.Cases
{
    public class WKTotalCountResultDto
    {
        public IEnumerable<WKCaseDto> Data { get; set; }
        public int TotalCount { get; set; }
    }
}
