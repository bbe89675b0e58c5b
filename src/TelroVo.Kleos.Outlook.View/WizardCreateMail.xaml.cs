using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The questions of a mail template (WizardCreateMailViewModel).
    /// </summary>
    public partial class WizardCreateMail : UserControl
    {
        public WizardCreateMail()
        {
            InitializeComponent();
        }
    }
}
