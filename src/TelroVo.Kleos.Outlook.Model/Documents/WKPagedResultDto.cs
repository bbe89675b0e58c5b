/*
 * One page of results with the total count. Items starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Model.Documents
{
    public class WKPagedResultDto<T>
    {
        public List<T> Items { get; set; } = new List<T>();
        public int TotalCount { get; set; }
        public int CurrentPage { get; set; }
    }
}
