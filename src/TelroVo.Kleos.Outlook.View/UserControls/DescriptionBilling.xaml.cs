using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The own description of a billing line (BillingItemViewModel), which the booking page's RemoveCommand drops.
    /// </summary>
    public partial class DescriptionBilling : UserControl
    {
        public DescriptionBilling()
        {
            InitializeComponent();
        }
    }
}
