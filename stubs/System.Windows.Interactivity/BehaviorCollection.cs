// Stand-in for System.Windows.Interactivity.BehaviorCollection of the Blend SDK (no registry serves that assembly).
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The behaviors of one element: a behavior added to the collection is attached to the element the
    /// collection belongs to, and detached when it is removed.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>, IAttachedObject
    {
        private readonly List<Behavior> _snapshot = new List<Behavior>();
        private DependencyObject _associatedObject;

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return _associatedObject;
            }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }
            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to another element.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            foreach (Behavior behavior in this)
            {
                behavior.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (Behavior behavior in this)
            {
                behavior.Detach();
            }
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Behavior behavior in e.NewItems)
                    {
                        ItemAdded(behavior);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Behavior behavior in e.OldItems)
                    {
                        ItemRemoved(behavior);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (Behavior behavior in e.OldItems)
                    {
                        ItemRemoved(behavior);
                    }
                    foreach (Behavior behavior in e.NewItems)
                    {
                        ItemAdded(behavior);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (Behavior behavior in _snapshot.ToArray())
                    {
                        ItemRemoved(behavior);
                    }
                    foreach (Behavior behavior in this)
                    {
                        ItemAdded(behavior);
                    }
                    break;
            }
        }

        private void ItemAdded(Behavior behavior)
        {
            if (_snapshot.Contains(behavior))
            {
                throw new InvalidOperationException("The behavior is already in the collection.");
            }
            _snapshot.Add(behavior);
            if (_associatedObject != null)
            {
                behavior.Attach(_associatedObject);
            }
        }

        private void ItemRemoved(Behavior behavior)
        {
            _snapshot.Remove(behavior);
            if (((IAttachedObject)behavior).AssociatedObject != null)
            {
                behavior.Detach();
            }
        }
    }
}
