// Stand-in for System.Windows.Interactivity.TriggerAction of the Blend SDK (no registry serves that assembly).
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal TriggerAction(Type associatedType)
        {
            _associatedType = associatedType;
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

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }
            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The action is already attached to another element.");
            }
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    string.Format("{0} can be attached only to a {1}.", GetType().Name, _associatedType.Name));
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        protected abstract void Invoke(object parameter);

        /// <summary>
        /// Runs the action for its trigger.
        /// </summary>
        internal void CallInvoke(object parameter)
        {
            // This stub always calls Invoke; the Blend SDK's TriggerAction calls it only while the
            // action's IsEnabled property is true (its default).
            Invoke(parameter);
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
