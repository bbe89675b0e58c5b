/*
 * Bridges the read-only TreeView.SelectedItem to a bindable SelectedItem while the behavior is
 * attached. Selection changes in the tree are pushed into the property, and a TreeViewItem
 * assigned to the property is marked selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace TelroVo.Kleos.Outlook.View.TreeViewBehavior
{
    /// <summary>
    /// Makes the selected item of a tree bindable (TreeView.SelectedItem is read-only).
    /// </summary>
    public class TreeViewBehavior : Behavior<TreeView>
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeViewBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject != null)
            {
                AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        /// <summary>
        /// Acts only on a TreeViewItem value. Any other value, such as a data item, leaves the
        /// tree's selection as it is.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = e.NewValue as TreeViewItem;
            if (item != null)
            {
                item.SetValue(TreeViewItem.IsSelectedProperty, true);
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // SetCurrentValue keeps an existing binding in place, so with the default two-way
            // binding the new selection reaches the source.
            SetCurrentValue(SelectedItemProperty, e.NewValue);
        }
    }
}
