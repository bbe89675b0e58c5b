/*
 * Gives a ScrollViewer first claim on the mouse wheel when its attached TopMouseScrollPriority is
 * true. It does this by handling the tunnelling PreviewMouseWheel before nested controls see the
 * wheel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.View.TopMouseScrollPriorityBehavior
{
    /// <summary>
    /// <c>TopMouseScrollPriority</c> on a scroll viewer: the mouse wheel scrolls it even over the lists and
    /// boxes inside it, which would otherwise take the wheel for themselves.
    /// </summary>
    public static class TopMouseScrollPriorityBehavior
    {
        public static readonly DependencyProperty TopMouseScrollPriorityProperty =
            DependencyProperty.RegisterAttached("TopMouseScrollPriority", typeof(bool), typeof(TopMouseScrollPriorityBehavior),
                new FrameworkPropertyMetadata(false, OnTopMouseScrollPriorityChanged));

        public static bool GetTopMouseScrollPriority(DependencyObject obj)
        {
            return (bool)obj.GetValue(TopMouseScrollPriorityProperty);
        }

        public static void SetTopMouseScrollPriority(DependencyObject obj, bool value)
        {
            obj.SetValue(TopMouseScrollPriorityProperty, value);
        }

        private static void OnTopMouseScrollPriorityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;
            if (scrollViewer == null)
            {
                // Setting the property on anything but a ScrollViewer throws. Removing the handler
                // before adding it keeps at most one subscription, and a false value leaves none.
                throw new InvalidOperationException("TopMouseScrollPriority can only be set on a ScrollViewer.");
            }

            scrollViewer.PreviewMouseWheel -= ScrollViewer_PreviewMouseWheel;
            if ((bool)e.NewValue)
            {
                scrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            }
        }

        private static void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // The wheel delta is positive when the wheel rolls away from the user, usually 120 per
            // notch. An offset of 300 therefore becomes 180, moving toward the top. Marking the
            // event handled keeps the nested controls from acting on the wheel.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
