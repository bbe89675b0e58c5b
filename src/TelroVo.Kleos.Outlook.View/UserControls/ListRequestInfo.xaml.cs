using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by one entry of a list (RequestInfoViewModel).
    /// </summary>
    public partial class ListRequestInfo : UserControl
    {
        public ListRequestInfo()
        {
            InitializeComponent();
        }
    }
}
