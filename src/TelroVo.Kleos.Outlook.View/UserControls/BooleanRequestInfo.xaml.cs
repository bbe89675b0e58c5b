using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A yes/no question of a mail template (RequestInfoViewModel): the answer is Y or N.
    /// </summary>
    public partial class BooleanRequestInfo : UserControl
    {
        public BooleanRequestInfo()
        {
            InitializeComponent();
        }
    }
}
