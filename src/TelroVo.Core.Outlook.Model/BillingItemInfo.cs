/*
 * Holds one billing item's ids, kind, quantity with unit, description and a BillingKind category.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class BillingItemInfo
    {
        public int ID { get; set; }
        public int IDType { get; set; }
        public int Kind { get; set; }
        public double Quantity { get; set; }
        public string UnitMeasure { get; set; }
        public string Description { get; set; }
        public BillingKind BillingCategory { get; set; }

        /// <summary>
        /// A new item's BillingCategory is NEW, the enum's zero value.
        /// </summary>
        public enum BillingKind
        {
            NEW,
            Fee,
            Available
        }
    }
}
