using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by the entries ticked in a drop-down list (RequestInfoViewModel).
    /// </summary>
    public partial class ComboMultiSelectionRequestInfo : UserControl
    {
        public ComboMultiSelectionRequestInfo()
        {
            InitializeComponent();
        }
    }
}
