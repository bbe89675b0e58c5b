using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// A follow-up of the filed mail (FollowUpViewModel): the action due, its date, a note and its owner.
    /// </summary>
    public partial class FollowUp : UserControl
    {
        public FollowUp()
        {
            InitializeComponent();
        }
    }
}
