using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The mail a page works on: its subject and sender (its view model's MailItem).
    /// </summary>
    public partial class MailDescription : UserControl
    {
        public MailDescription()
        {
            InitializeComponent();
        }
    }
}
