using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The description of what a page books or creates (its view model's Description).
    /// </summary>
    public partial class DescriptionBox : UserControl
    {
        public DescriptionBox()
        {
            InitializeComponent();
        }
    }
}
