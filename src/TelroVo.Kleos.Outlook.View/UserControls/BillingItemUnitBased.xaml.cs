using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The quantity of a billing line in its unit (BillingItemViewModel).
    /// </summary>
    public partial class BillingItemUnitBased : UserControl
    {
        public BillingItemUnitBased()
        {
            InitializeComponent();
        }
    }
}
