using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// What the pages creating an entity for the filed mails share: the mails and the owner (ActivityViewModel).
    /// </summary>
    public partial class Activity : UserControl
    {
        public Activity()
        {
            InitializeComponent();
        }
    }
}
