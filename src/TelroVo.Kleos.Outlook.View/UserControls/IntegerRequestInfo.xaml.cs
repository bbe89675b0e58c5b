using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by a whole number (RequestInfoViewModel), checked as it is typed.
    /// </summary>
    public partial class IntegerRequestInfo : UserControl
    {
        public IntegerRequestInfo()
        {
            InitializeComponent();
        }
    }
}
