using System.Windows;
using System.Windows.Controls;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A tree item dropped on another: the containers here, their items for the view model.
    /// </summary>
    public class DroppingRoutedEventArgs : RoutedEventArgs, IDroppingElement
    {
        public DroppingRoutedEventArgs(TreeViewItem sourceItem, TreeViewItem targetItem, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            SourceItem = sourceItem;
            TargetItem = targetItem;
        }

        public TreeViewItem SourceItem { get; }

        public TreeViewItem TargetItem { get; }

        object IDroppingElement.SourceItem
        {
            get { return SourceItem?.Header; }
        }

        object IDroppingElement.TargetItem
        {
            get { return TargetItem?.Header; }
        }
    }
}
