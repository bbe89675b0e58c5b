// Stand-in for System.Windows.Interactivity.EventTrigger of the Blend SDK (no registry serves that assembly).
using System.Reflection;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Fires when the element it is attached to raises the event named <see cref="EventName"/> (by default
    /// Loaded); the actions receive the event's arguments.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        private string _eventName = "Loaded";
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
        }

        public EventTrigger(string eventName)
        {
            _eventName = eventName;
        }

        /// <summary>
        /// EventName is a plain property in this stub, so it cannot be bound or styled; in the
        /// Blend SDK it is backed by a dependency property (EventNameProperty).
        /// </summary>
        public string EventName
        {
            get { return _eventName; }
            set
            {
                if (_eventName == value)
                {
                    return;
                }
                DependencyObject element = AssociatedObject;
                Unsubscribe();
                _eventName = value;
                Subscribe(element);
            }
        }

        protected override void OnAttached()
        {
            Subscribe(AssociatedObject);
        }

        protected override void OnDetaching()
        {
            Unsubscribe();
        }

        /// <summary>
        /// Only the events of the element the trigger is attached to are looked up here; the Blend
        /// SDK's EventTrigger can also listen to another object given by SourceObject or
        /// SourceName.
        /// </summary>
        private void Subscribe(DependencyObject element)
        {
            if (element == null || string.IsNullOrEmpty(_eventName))
            {
                return;
            }

            EventInfo eventInfo = element.GetType().GetEvent(_eventName);
            if (eventInfo == null)
            {
                throw new ArgumentException(string.Format("{0} has no event {1}.", element.GetType().Name, _eventName));
            }

            MethodInfo method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, method);
            _event = eventInfo;
            _event.AddEventHandler(element, _handler);
        }

        private void Unsubscribe()
        {
            if (_event != null && AssociatedObject != null)
            {
                _event.RemoveEventHandler(AssociatedObject, _handler);
            }
            _event = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }
}
