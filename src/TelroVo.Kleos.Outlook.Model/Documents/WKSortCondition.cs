/*
 * A sort on a named property with a direction. The enum's explicit values make Ascending its
 * default, 0.
 */
namespace TelroVo.Kleos.Outlook.Model.Documents
{
    public class WKSortCondition
    {
        public string PropertyName { get; set; }
        public WKSortOrder Order { get; set; }
        public bool UseProvider { get; set; }
    }

    public enum WKSortOrder
    {
        Ascending = 0,
        Descending = 1
    }
}
