using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls.Tutorial
{
    /// <summary>
    /// The first step of the tutorial: what the add-in does.
    /// </summary>
    public partial class TutorialWelcome : UserControl
    {
        public TutorialWelcome()
        {
            InitializeComponent();
        }
    }
}
