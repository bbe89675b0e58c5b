using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The choice of the country whose firms the user signs in to (SelectionCountryViewModel).
    /// </summary>
    public partial class SelectionCountry : UserControl
    {
        public SelectionCountry()
        {
            InitializeComponent();
        }
    }
}
