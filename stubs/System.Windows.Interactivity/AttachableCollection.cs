// Stand-in for System.Windows.Interactivity.AttachableCollection of the Blend SDK (no registry serves that assembly).
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Items of one element: an item added is attached to the element the collection is attached to, and
    /// detached when it is removed.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> _snapshot = new List<T>();
        private DependencyObject _associatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        protected DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return _associatedObject;
            }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return AssociatedObject; }
        }

        /// <summary>
        /// This stub attaches the items itself and has no OnAttached or OnDetaching hooks for
        /// subclasses, unlike the Blend SDK's collection, whose derived trigger collections do
        /// their attaching in those overrides.
        /// </summary>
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
            foreach (T item in this)
            {
                item.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (T item in this)
            {
                item.Detach();
            }
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    ItemRemoved(item);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (T item in _snapshot.ToArray())
                {
                    ItemRemoved(item);
                }
                foreach (T item in this)
                {
                    ItemAdded(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    ItemAdded(item);
                }
            }
        }

        private void ItemAdded(T item)
        {
            if (_snapshot.Contains(item))
            {
                throw new InvalidOperationException("The item is already in the collection.");
            }
            _snapshot.Add(item);
            if (_associatedObject != null)
            {
                item.Attach(_associatedObject);
            }
        }

        private void ItemRemoved(T item)
        {
            _snapshot.Remove(item);
            if (item.AssociatedObject != null)
            {
                item.Detach();
            }
        }
    }

    /// <summary>
    /// The actions of a trigger, attached to the trigger's element.
    /// </summary>
    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    /// <summary>
    /// The triggers of an element.
    /// </summary>
    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        internal TriggerCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }
}
