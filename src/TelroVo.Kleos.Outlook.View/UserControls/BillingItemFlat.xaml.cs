using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The billing lines of an activity that is not booked by time (BookActivityViewModel), each with its quantity.
    /// </summary>
    public partial class BillingItemFlat : UserControl
    {
        public BillingItemFlat()
        {
            InitializeComponent();
        }
    }
}
