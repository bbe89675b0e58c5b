using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by a number (RequestInfoViewModel), checked as it is typed.
    /// </summary>
    public partial class DoubleRequestInfo : UserControl
    {
        public DoubleRequestInfo()
        {
            InitializeComponent();
        }
    }
}
