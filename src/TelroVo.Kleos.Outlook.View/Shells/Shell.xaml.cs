using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.Shells
{
    /// <summary>
    /// The task pane of an Outlook window (ShellViewModel).
    /// </summary>
    public partial class Shell : UserControl
    {
        public Shell()
        {
            InitializeComponent();
        }
    }
}
