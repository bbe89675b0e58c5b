using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// A new mail being written for a case (NewMailViewModel).
    /// </summary>
    public partial class NewMail : UserControl
    {
        public NewMail()
        {
            InitializeComponent();
        }
    }
}
