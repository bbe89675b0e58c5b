using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by text, on one line or several (RequestInfoViewModel).
    /// </summary>
    public partial class TextRequestInfo : UserControl
    {
        public TextRequestInfo()
        {
            InitializeComponent();
        }
    }
}
