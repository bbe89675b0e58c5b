using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by one entry of a tree (RequestInfoViewModel).
    /// </summary>
    public partial class TreeRequestInfo : UserControl
    {
        public TreeRequestInfo()
        {
            InitializeComponent();
        }
    }
}
