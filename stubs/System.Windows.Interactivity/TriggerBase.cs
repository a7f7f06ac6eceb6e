// Stand-in for System.Windows.Interactivity (Blend behaviours, not served by any registry): the base of triggers that run actions.
namespace System.Windows.Interactivity
{
    [Markup.ContentProperty(nameof(Actions))]
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        private DependencyObject _associatedObject;

        protected TriggerBase()
        {
            Actions = new TriggerActionCollection();
        }

        public TriggerActionCollection Actions { get; }

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        protected DependencyObject AssociatedObject => _associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            Actions.Detach();
            _associatedObject = null;
        }

        /// <summary>
        /// The library first raises PreviewInvoke, which can cancel the actions, but this stub has
        /// no such event.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
