using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls.Tutorial
{
    /// <summary>
    /// The step of the tutorial on getting started with a mail: select it, or write a new one.
    /// </summary>
    public partial class TutorialNewMail : UserControl
    {
        public TutorialNewMail()
        {
            InitializeComponent();
        }
    }
}
