using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The choice of the template of a new mail (MailPatternViewModel), among the recent ones or by name.
    /// </summary>
    public partial class MailPattern : UserControl
    {
        public MailPattern()
        {
            InitializeComponent();
        }
    }
}
