/*
 * Lets the user drag the selected tree item onto another one and reports the pair through a
 * bubbling routed event, without moving anything itself. A left press records where it started, a
 * move past the system drag distance starts a blocking drag of the selected container, DragOver
 * shows whether the item under the pointer may receive it, and Drop raises DroppingElement only if
 * a DragOver happened during that drag. The dragged item and the DragOver flag are shared by these
 * handlers and reset after each drop, and every handler does nothing while AllowDrop is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// A tree whose items can be dragged onto one another (with <see cref="UIElement.AllowDrop"/>): a
    /// drop raises <see cref="DroppingElement"/> with the dragged item and the one it was dropped on.
    /// </summary>
    public class DraggableTreeView : TreeView
    {
        /// <summary>
        /// Registered as bubbling, so a handler on the tree or on any element above it receives the
        /// drop, with DroppingRoutedEventArgs as its arguments.
        /// </summary>
        public static readonly RoutedEvent DroppingElementEvent =
            EventManager.RegisterRoutedEvent("DroppingElement", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DraggableTreeView));

        /// <summary>
        /// Where the last left press happened, in tree coordinates; a drag starts only once the
        /// pointer leaves a small box around this point.
        /// </summary>
        private Point _lastMouseDown;
        /// <summary>
        /// Set when a drag starts here and cleared after the drop, so this tree's DragOver and Drop
        /// only act on items dragged from this same tree.
        /// </summary>
        private TreeViewItem draggedItem;
        /// <summary>
        /// Set false as a drag starts and true by DragOver; Drop requires it, so a drop for which
        /// this tree saw no DragOver is ignored.
        /// </summary>
        private bool _dragOverAppened;

        public DraggableTreeView()
        {
            // The preview event is used so the press is recorded even when a tree item marks the
            // bubbling mouse event handled.
            PreviewMouseDown += TreeView_MouseDown;
            MouseMove += treeView_MouseMove;
            DragOver += treeView_DragOver;
            Drop += treeView_Drop;
        }

        public event RoutedEventHandler DroppingElement
        {
            add { AddHandler(DroppingElementEvent, value); }
            remove { RemoveHandler(DroppingElementEvent, value); }
        }

        private void TreeView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!AllowDrop)
            {
                return;
            }
            if (e.ChangedButton == MouseButton.Left)
            {
                _lastMouseDown = e.GetPosition(this);
            }
        }

        /// <summary>
        /// With the left button held and moved far enough, the selected item is dragged.
        /// </summary>
        private void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (!AllowDrop)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point position = e.GetPosition(this);
            // Example: with a drag distance of 4 on both axes, a move of (3, 2) is still a click,
            // while (3, 5) starts a drag because Y went past it.
            if (Math.Abs(position.X - _lastMouseDown.X) <= SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - _lastMouseDown.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // The container under the pointer must be the selected one; a move over empty space or
            // over an unselected item starts nothing.
            draggedItem = GetNearestContainer(e.OriginalSource as UIElement);
            if (draggedItem == null || !draggedItem.IsSelected)
            {
                return;
            }

            _dragOverAppened = false;
            // DoDragDrop blocks until the drop or cancel, and DragOver and Drop run while it
            // waits.
            DragDrop.DoDragDrop(this, draggedItem, DragDropEffects.Move);
        }

        private void treeView_DragOver(object sender, DragEventArgs e)
        {
            if (!AllowDrop)
            {
                return;
            }

            try
            {
                TreeViewItem target = GetNearestContainer(e.OriginalSource as UIElement);
                // Move is shown only over a tree item that CheckDropTarget accepts; otherwise
                // None, so the cursor shows that no drop is possible.
                e.Effects = target != null && draggedItem != null && CheckDropTarget(draggedItem, target)
                    ? DragDropEffects.Move
                    : DragDropEffects.None;
                _dragOverAppened = true;
                // Marked handled so DragOver handlers of outer elements do not run for it and
                // change the effect set here.
                e.Handled = true;
            }
            catch (Exception)
            {
                // A drag that cannot be read leaves the tree as it is.
            }
        }

        private void treeView_Drop(object sender, DragEventArgs e)
        {
            if (!AllowDrop)
            {
                return;
            }

            try
            {
                // None until every check passes, so the drag source sees no move for a refused
                // drop.
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                TreeViewItem target = GetNearestContainer(e.OriginalSource as UIElement);
                if (_dragOverAppened && draggedItem != null && target != null && CheckDropTarget(draggedItem, target))
                {
                    e.Effects = DragDropEffects.Move;
                    RaiseEvent(new DroppingRoutedEventArgs(draggedItem, target, DroppingElementEvent));
                }
            }
            catch (Exception)
            {
                // A drop that cannot be read leaves the tree as it is.
            }
            finally
            {
                // Reset in every case, so the next drag starts with no item and no DragOver seen.
                draggedItem = null;
                _dragOverAppened = false;
            }
        }

        private bool CheckDropTarget(TreeViewItem source, TreeViewItem target)
        {
            // object.Equals compares the items bound to the two containers, so an item dropped on
            // itself or on one with an equal item is refused, and so is a container with no item.
            return source.Header != null && !Equals(source.Header, target.Header);
        }

        private TreeViewItem GetNearestContainer(UIElement element)
        {
            // The element under the pointer is usually part of an item's template, so the nearest
            // TreeViewItem above it is used; the result is null where there is none, as over empty
            // tree space.
            return element as TreeViewItem ?? FindVisualParent<TreeViewItem>(element);
        }

        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, which is why the caller tests the element itself
            // first; a null child gives null.
            DependencyObject parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                var typed = parent as T;
                if (typed != null)
                {
                    return typed;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
