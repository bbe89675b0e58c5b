/*
 * Spinning progress ring whose visual states and dot geometry follow its dependency properties.
 * Each property callback hands its work to Run, which queues the work until the template exists
 * and runs it directly after that. OnApplyTemplate drains the queue in arrival order, then sets
 * both visual state groups. The size-related properties are computed from BindableWidth for the
 * template to bind to.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.Commons.Views.Controls
{
    /// <summary>
    /// A ring of dots that turns while IsActive. Until the template is applied, the changes of the
    /// bindable properties are queued and run in order by OnApplyTemplate.
    /// </summary>
    [TemplateVisualState(Name = "Large", GroupName = "SizeStates")]
    [TemplateVisualState(Name = "Small", GroupName = "SizeStates")]
    [TemplateVisualState(Name = "Inactive", GroupName = "ActiveStates")]
    [TemplateVisualState(Name = "Active", GroupName = "ActiveStates")]
    public class ProgressRing : Control
    {
        /// <summary>
        /// The callback fires only on a change, so the geometry properties stay at 0 until
        /// BindableWidth is set to something other than its default.
        /// </summary>
        public static readonly DependencyProperty BindableWidthProperty = DependencyProperty.Register(
            "BindableWidth", typeof(double), typeof(ProgressRing), new PropertyMetadata(0.0, BindableWidthCallback));

        /// <summary>
        /// Binds two-way by default, so a binding without an explicit mode can also write back to
        /// its source.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsActiveChanged));

        /// <summary>
        /// Defaults to true, so the Large state applies until IsLarge is set to false.
        /// </summary>
        public static readonly DependencyProperty IsLargeProperty = DependencyProperty.Register(
            "IsLarge", typeof(bool), typeof(ProgressRing), new PropertyMetadata(true, IsLargeChangedCallback));

        public static readonly DependencyProperty MaxSideLengthProperty = DependencyProperty.Register(
            "MaxSideLength", typeof(double), typeof(ProgressRing), new PropertyMetadata(0.0));

        public static readonly DependencyProperty EllipseDiameterProperty = DependencyProperty.Register(
            "EllipseDiameter", typeof(double), typeof(ProgressRing), new PropertyMetadata(0.0));

        public static readonly DependencyProperty EllipseOffsetProperty = DependencyProperty.Register(
            "EllipseOffset", typeof(Thickness), typeof(ProgressRing), new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// A non-null list means the template has not been applied yet. OnApplyTemplate sets it to
        /// null, and from then on Run executes work immediately.
        /// </summary>
        private List<Action> _deferredActions = new List<Action>();

        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        public double BindableWidth
        {
            get { return (double)GetValue(BindableWidthProperty); }
            set { SetValue(BindableWidthProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public bool IsLarge
        {
            get { return (bool)GetValue(IsLargeProperty); }
            set { SetValue(IsLargeProperty, value); }
        }

        public double MaxSideLength
        {
            get { return (double)GetValue(MaxSideLengthProperty); }
            set { SetValue(MaxSideLengthProperty, value); }
        }

        public double EllipseDiameter
        {
            get { return (double)GetValue(EllipseDiameterProperty); }
            set { SetValue(EllipseDiameterProperty, value); }
        }

        public Thickness EllipseOffset
        {
            get { return (Thickness)GetValue(EllipseOffsetProperty); }
            set { SetValue(EllipseOffsetProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The field is cleared before the loop runs, so any property change made by a queued
            // action executes at once instead of being appended to the list being iterated.
            var actions = _deferredActions;
            _deferredActions = null;
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    action();
                }
            }

            // These run unconditionally because default values never raise the change callbacks.
            // Without them, a ring whose IsActive and IsLarge were never changed would get no
            // visual state.
            UpdateLargeState();
            UpdateActiveState();
        }

        private static void BindableWidthCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ring = (ProgressRing)d;
            // Every width change queued before the template loads adds its own call, and since
            // they run in order, the last width wins.
            ring.Run(() => ring.SetEllipseGeometry((double)e.NewValue));
        }

        private static void IsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ring = (ProgressRing)d;
            ring.Run(ring.UpdateActiveState);
        }

        private static void IsLargeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ring = (ProgressRing)d;
            ring.Run(ring.UpdateLargeState);
        }

        /// <summary>
        /// The single path for property work, so the same change logic is used before and after the
        /// template loads.
        /// </summary>
        private void Run(Action action)
        {
            if (_deferredActions != null)
            {
                _deferredActions.Add(action);
            }
            else
            {
                action();
            }
        }

        private void SetEllipseGeometry(double width)
        {
            // Widths up to and including 60 get a fixed geometry. For example, a width of 50 gives
            // a side length of 60, a diameter of 4 and a top offset of 24.
            if (width <= 60)
            {
                MaxSideLength = 60;
                EllipseDiameter = 4;
                EllipseOffset = new Thickness(0, 24, 0, 0);
            }
            else
            {
                // Larger widths scale the geometry. For example, a width of 100 gives a side
                // length of 100, a diameter of 100/10+6 = 16 and a top offset of 100/2.5+24 = 64.
                MaxSideLength = width;
                EllipseDiameter = width / 10 + 6;
                EllipseOffset = new Thickness(0, width / 2.5 + 24, 0, 0);
            }
        }

        private void UpdateActiveState()
        {
            // The final true argument plays the state transition rather than jumping to the state.
            VisualStateManager.GoToState(this, IsActive ? "Active" : "Inactive", true);
        }

        private void UpdateLargeState()
        {
            VisualStateManager.GoToState(this, IsLarge ? "Large" : "Small", true);
        }
    }
}
