using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The band above a page that shows the case the user chose; what it shows of the case is its
    /// <see cref="InnerContent"/>.
    /// </summary>
    public partial class CaseChosenByTheUser : UserControl
    {
        public static readonly DependencyProperty InnerContentProperty =
            DependencyProperty.Register("InnerContent", typeof(object), typeof(CaseChosenByTheUser), new PropertyMetadata(null));

        public CaseChosenByTheUser()
        {
            InitializeComponent();
        }

        public object InnerContent
        {
            get { return GetValue(InnerContentProperty); }
            set { SetValue(InnerContentProperty, value); }
        }
    }
}
