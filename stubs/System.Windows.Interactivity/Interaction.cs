// Stand-in for System.Windows.Interactivity.Interaction of the Blend SDK (no registry serves that assembly).
namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(OnCollectionChanged));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(OnCollectionChanged));

        /// <summary>
        /// The triggers of <paramref name="obj"/>, created and attached to it on first use.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            return GetCollection(obj, TriggersProperty, () => new TriggerCollection());
        }

        /// <summary>
        /// The behaviors of <paramref name="obj"/>, created and attached to it on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            return GetCollection(obj, BehaviorsProperty, () => new BehaviorCollection());
        }

        private static T GetCollection<T>(DependencyObject obj, DependencyProperty property, Func<T> create) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var collection = (T)obj.GetValue(property);
            if (collection == null)
            {
                collection = create();
                obj.SetValue(property, collection);
            }
            return collection;
        }

        private static void OnCollectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var oldCollection = (IAttachedObject)e.OldValue;
            var newCollection = (IAttachedObject)e.NewValue;
            if (oldCollection == newCollection)
            {
                return;
            }
            if (oldCollection != null && oldCollection.AssociatedObject != null)
            {
                oldCollection.Detach();
            }
            if (newCollection != null && obj != null)
            {
                if (newCollection.AssociatedObject != null)
                {
                    throw new InvalidOperationException("The collection is already attached to another element.");
                }
                newCollection.Attach(obj);
            }
        }
    }
}
