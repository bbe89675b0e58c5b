using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by the entries ticked in a grid of choices (RequestInfoViewModel).
    /// </summary>
    public partial class GridRequestInfo : UserControl
    {
        public GridRequestInfo()
        {
            InitializeComponent();
        }
    }
}
