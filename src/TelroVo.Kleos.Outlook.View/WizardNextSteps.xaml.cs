using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The further steps after a filing, one after the other (WizardNextStepsViewModel).
    /// </summary>
    public partial class WizardNextSteps : UserControl
    {
        public WizardNextSteps()
        {
            InitializeComponent();
        }
    }
}
