using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The booking of a timesheet activity on the case of the filed mails (BookActivityViewModel).
    /// </summary>
    public partial class BookActivity : UserControl
    {
        public BookActivity()
        {
            InitializeComponent();
        }
    }
}
