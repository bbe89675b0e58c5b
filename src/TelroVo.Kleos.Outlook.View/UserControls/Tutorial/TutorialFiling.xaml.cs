using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls.Tutorial
{
    /// <summary>
    /// The step of the tutorial on filing a mail and its attachments.
    /// </summary>
    public partial class TutorialFiling : UserControl
    {
        public TutorialFiling()
        {
            InitializeComponent();
        }
    }
}
