using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// The folders of a case: searched, created, moved by dragging, one chosen (SearchFoldersViewModel).
    /// </summary>
    public partial class SearchFolders : UserControl
    {
        public SearchFolders()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A folder dropped on another goes to the tree's command (in its Tag) with both of them.
        /// </summary>
        private void OnDroppingElement(object sender, RoutedEventArgs e)
        {
            var command = (sender as FrameworkElement)?.Tag as ICommand;
            if (command != null && command.CanExecute(e))
            {
                command.Execute(e);
            }
        }
    }
}
