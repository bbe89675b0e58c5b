using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The search of a case (SearchCasesViewModel).
    /// </summary>
    public partial class SearchCases : UserControl
    {
        public SearchCases()
        {
            InitializeComponent();
        }
    }
}
