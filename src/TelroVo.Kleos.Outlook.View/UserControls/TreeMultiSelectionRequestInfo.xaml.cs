using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by the entries ticked in a tree (RequestInfoViewModel).
    /// </summary>
    public partial class TreeMultiSelectionRequestInfo : UserControl
    {
        public TreeMultiSelectionRequestInfo()
        {
            InitializeComponent();
        }
    }
}
