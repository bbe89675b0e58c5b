/*
 * Lets an element scroll during drag and drop when its attached ScrollOnDragDrop is set to true.
 * The change callback hooks the element's PreviewDragOver. Each such event looks for a
 * ScrollViewer, first among the element's visual descendants and then among its ancestors, and
 * moves it 20 units up or down when the pointer is within 40 units of the element's top or bottom
 * edge. Every drag-over event moves it one step, so scrolling keeps going for as long as those
 * events arrive near an edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// <c>ScrollOnDragDrop</c>: while something is dragged over the element near its top or bottom edge,
    /// its scroll viewer (inside it, or else around it) scrolls that way.
    /// </summary>
    public static class DragDropExtension
    {
        public static readonly DependencyProperty ScrollOnDragDropProperty =
            DependencyProperty.RegisterAttached("ScrollOnDragDrop", typeof(bool), typeof(DragDropExtension),
                new PropertyMetadata(false, HandleScrollOnDragDropChanged));

        /// <summary>
        /// Height, in device-independent units, of the band along the top edge and the bottom edge
        /// where the pointer causes scrolling.
        /// </summary>
        private const double EdgeTolerance = 40;
        /// <summary>
        /// Change of vertical offset applied on each drag-over event that falls inside one of the
        /// bands.
        /// </summary>
        private const double ScrollStep = 20;

        public static bool GetScrollOnDragDrop(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            return (bool)element.GetValue(ScrollOnDragDropProperty);
        }

        public static void SetScrollOnDragDrop(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            element.SetValue(ScrollOnDragDropProperty, value);
        }

        /// <summary>
        /// The nearest visual ancestor of <paramref name="element"/> of type <typeparamref name="T"/>, or null.
        /// </summary>
        public static T GetFirstVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            // Starts from the visual parent, so the element itself is never a candidate; a null
            // element gives null.
            DependencyObject parent = element == null ? null : VisualTreeHelper.GetParent(element);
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

        /// <summary>
        /// Throws for anything that is not a UIElement, because the handler needs PreviewDragOver.
        /// Removing the handler first keeps at most one subscription, and a false value leaves it
        /// removed.
        /// </summary>
        private static void HandleScrollOnDragDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as UIElement;
            if (container == null)
            {
                throw new InvalidOperationException("ScrollOnDragDrop can only be set on a UIElement.");
            }

            container.PreviewDragOver -= OnContainerPreviewDragOver;
            if ((bool)e.NewValue)
            {
                container.PreviewDragOver += OnContainerPreviewDragOver;
            }
        }

        private static void OnContainerPreviewDragOver(object sender, DragEventArgs e)
        {
            var container = (UIElement)sender;
            // A scroll viewer inside the element wins over one around it. Both searches start at
            // the element's children or parent, so the element itself is never taken.
            ScrollViewer scrollViewer = GetFirstVisualChild<ScrollViewer>(container) ?? GetFirstVisualParent<ScrollViewer>(container);
            if (scrollViewer == null)
            {
                return;
            }

            // Example: with a rendered height of 300, a pointer at Y 25 scrolls up and one at Y
            // 270 scrolls down, while any position from 40 to 260 leaves the offset alone.
            double position = e.GetPosition(container).Y;
            if (position < EdgeTolerance)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - ScrollStep);
            }
            else if (position > container.RenderSize.Height - EdgeTolerance)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + ScrollStep);
            }
        }

        /// <summary>
        /// Depth first in visual-tree order: each child is tested before its own descendants, and
        /// the first match at any depth is returned. An element with no visual children gives null.
        /// </summary>
        private static T GetFirstVisualChild<T>(DependencyObject element) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? GetFirstVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
