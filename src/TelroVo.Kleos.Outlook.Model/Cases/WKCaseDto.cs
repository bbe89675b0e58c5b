/*
 * Holds one case as a plain property bag. The nullable caps, creation date and group id can be
 * null, while the two int ids read zero when unset.
 */
using System;

namespace TelroVo.Kleos.Outlook.Model.Cases
{
    public class WKCaseDto
    {
        public int Id { get; set; }
        public int InternalId { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string DescriptionLong { get; set; }
        public double? CapOnHours { get; set; }
        public double? CapOnFees { get; set; }
        public DateTime? CreationDate { get; set; }
        public Guid? GroupId { get; set; }
    }
}
