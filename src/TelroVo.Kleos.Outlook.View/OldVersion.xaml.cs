using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The notice of a newer version of the add-in and where to get it (OldVersionViewModel).
    /// </summary>
    public partial class OldVersion : UserControl
    {
        public OldVersion()
        {
            InitializeComponent();
        }
    }
}
