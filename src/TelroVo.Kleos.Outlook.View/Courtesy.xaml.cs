using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Why the selection cannot be worked on (CourtesyViewModel).
    /// </summary>
    public partial class Courtesy : UserControl
    {
        public Courtesy()
        {
            InitializeComponent();
        }
    }
}
