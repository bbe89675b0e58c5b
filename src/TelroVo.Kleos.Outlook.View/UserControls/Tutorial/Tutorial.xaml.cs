using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls.Tutorial
{
    /// <summary>
    /// The tutorial (TutorialViewModel): the step shown, picked by TutorialViewSelector, and the button to the next one.
    /// </summary>
    public partial class Tutorial : UserControl
    {
        public Tutorial()
        {
            InitializeComponent();
        }
    }
}
