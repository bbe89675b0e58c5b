using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// A new mail already filed, with its menu beside it (NewMailFiledViewModel).
    /// </summary>
    public partial class NewMailFiled : UserControl
    {
        public NewMailFiled()
        {
            InitializeComponent();
        }
    }
}
