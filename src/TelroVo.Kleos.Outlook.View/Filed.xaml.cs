using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The filing of a mail into a case folder (FiledViewModel).
    /// </summary>
    public partial class Filed : UserControl
    {
        public Filed()
        {
            InitializeComponent();
        }
    }
}
