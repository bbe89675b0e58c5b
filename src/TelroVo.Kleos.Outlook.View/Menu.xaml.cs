using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// What can follow the filing of a mail into its case (MenuViewModel): an activity, an appointment, a task, a follow-up.
    /// </summary>
    public partial class Menu : UserControl
    {
        public Menu()
        {
            InitializeComponent();
        }
    }
}
