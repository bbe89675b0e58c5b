using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A billing line of an activity being booked (BillingItemViewModel): its quantity and its own description.
    /// </summary>
    public partial class BillingItem : UserControl
    {
        public BillingItem()
        {
            InitializeComponent();
        }
    }
}
