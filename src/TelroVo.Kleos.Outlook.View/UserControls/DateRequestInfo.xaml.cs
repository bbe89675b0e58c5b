using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A question of a mail template answered by a date (RequestInfoViewModel), kept as yyyyMMdd.
    /// </summary>
    public partial class DateRequestInfo : UserControl
    {
        public DateRequestInfo()
        {
            InitializeComponent();
        }
    }
}
