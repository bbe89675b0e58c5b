using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.Shells
{
    /// <summary>
    /// The shell beside a mail being written (SideShellViewModel).
    /// </summary>
    public partial class SideShell : UserControl
    {
        public SideShell()
        {
            InitializeComponent();
        }
    }
}
