using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// Containers and items of a tree at any depth (the tree's own generator knows only its first level).
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// The generated container of <paramref name="item"/> anywhere in the tree, or null.
        /// </summary>
        public static TreeViewItem XContainerFromItem(this TreeView treeView, object item)
        {
            var container = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            return container ?? ContainerFromItem(treeView, item);
        }

        /// <summary>
        /// The item of <paramref name="container"/> when the container belongs to the tree, or null.
        /// </summary>
        public static object XItemFromContainer(this TreeView treeView, TreeViewItem container)
        {
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(container);
            if (owner == null)
            {
                return null;
            }

            object item = owner.ItemContainerGenerator.ItemFromContainer(container);
            ItemsControl root = owner;
            while (root is TreeViewItem)
            {
                root = ItemsControl.ItemsControlFromItemContainer(root);
            }
            return root == treeView && item != DependencyProperty.UnsetValue ? item : null;
        }

        private static TreeViewItem ContainerFromItem(ItemsControl parent, object item)
        {
            foreach (object child in parent.Items)
            {
                var childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (childContainer == null)
                {
                    continue;
                }

                var container = childContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem
                    ?? ContainerFromItem(childContainer, item);
                if (container != null)
                {
                    return container;
                }
            }
            return null;
        }
    }
}
