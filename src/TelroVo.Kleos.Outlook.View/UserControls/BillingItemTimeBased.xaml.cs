using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The duration of an activity booked by time (BookActivityViewModel), in the steps the firm set.
    /// </summary>
    public partial class BillingItemTimeBased : UserControl
    {
        public BillingItemTimeBased()
        {
            InitializeComponent();
        }
    }
}
