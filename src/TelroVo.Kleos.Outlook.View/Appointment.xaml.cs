using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// An appointment on the case of the filed mails (AppointmentViewModel).
    /// </summary>
    public partial class Appointment : UserControl
    {
        public Appointment()
        {
            InitializeComponent();
        }
    }
}
