// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): a trigger that runs its actions when the element, or the source object, raises the named event.
using System.Reflection;

namespace System.Windows.Interactivity
{
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(nameof(SourceObject), typeof(object),
            typeof(EventTrigger), new PropertyMetadata(null, (d, e) => ((EventTrigger)d).OnAttached()));

        private EventInfo _event;
        private Delegate _handler;
        private object _source;

        /// <summary>
        /// The event of the source; Loaded when not set.
        /// </summary>
        public string EventName { get; set; } = "Loaded";

        /// <summary>
        /// The object whose event runs the actions, such as a bound view model; the element when not set.
        /// </summary>
        public object SourceObject
        {
            get => GetValue(SourceObjectProperty);
            set => SetValue(SourceObjectProperty, value);
        }

        protected override void OnAttached()
        {
            // A set source that is still null, such as a binding before its data context, hooks nothing.
            OnDetaching();
            _source = ReadLocalValue(SourceObjectProperty) == DependencyProperty.UnsetValue ? AssociatedObject : SourceObject;
            if (AssociatedObject == null || _source == null)
            {
                return;
            }

            _event = _source.GetType().GetEvent(EventName);
            if (_event == null)
            {
                throw new ArgumentException("Event " + EventName + " not found on " + _source.GetType().Name);
            }

            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            _event.AddEventHandler(_source, _handler);
        }

        protected override void OnDetaching()
        {
            _event?.RemoveEventHandler(_source, _handler);
            _event = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }
}
