// Stand-in for System.Windows.Interactivity.Interaction of the Blend SDK (no registry serves that assembly).
namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(OnBehaviorsChanged));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(OnTriggersChanged));

        /// <summary>
        /// The triggers of <paramref name="obj"/>, created and attached to it on first use.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        /// <summary>
        /// The behaviors of <paramref name="obj"/>, created and attached to it on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var oldBehaviors = (BehaviorCollection)e.OldValue;
            var newBehaviors = (BehaviorCollection)e.NewValue;
            if (oldBehaviors == newBehaviors)
            {
                return;
            }
            if (oldBehaviors != null && oldBehaviors.AssociatedObject != null)
            {
                oldBehaviors.Detach();
            }
            if (newBehaviors != null && obj != null)
            {
                if (newBehaviors.AssociatedObject != null)
                {
                    throw new InvalidOperationException("The behavior collection is already attached to another element.");
                }
                newBehaviors.Attach(obj);
            }
        }

        private static void OnTriggersChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var oldTriggers = (IAttachedObject)e.OldValue;
            var newTriggers = (IAttachedObject)e.NewValue;
            if (oldTriggers == newTriggers)
            {
                return;
            }
            if (oldTriggers != null && oldTriggers.AssociatedObject != null)
            {
                oldTriggers.Detach();
            }
            if (newTriggers != null && obj != null)
            {
                if (newTriggers.AssociatedObject != null)
                {
                    throw new InvalidOperationException("The trigger collection is already attached to another element.");
                }
                newTriggers.Attach(obj);
            }
        }
    }
}
