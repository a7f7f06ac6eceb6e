// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): an action that works on a target element.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// The target is TargetObject when set, else the element the trigger is attached to.
    /// </summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction<DependencyObject> where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register(nameof(TargetObject), typeof(object), typeof(TargetedTriggerAction<T>), new PropertyMetadata(null));

        public object TargetObject
        {
            get => GetValue(TargetObjectProperty);
            set => SetValue(TargetObjectProperty, value);
        }

        protected T Target => (TargetObject ?? AssociatedObject) as T;
    }
}
