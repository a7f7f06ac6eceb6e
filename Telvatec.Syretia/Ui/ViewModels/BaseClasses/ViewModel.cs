using System;
using Ninject;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Ui.ViewModels.BaseClasses
{
    /// <summary>
    /// Base of the view models made by the kernel. After the properties are injected, Initialize
    /// subscribes the view model to the events of every ISubscriber&lt;T&gt; it implements.
    /// </summary>
    public abstract class ViewModel : ViewModelBase, IInitializable, IDisposable
    {
        [Inject]
        public IEventAggregator EventAggregator { get; set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Called by the kernel after the properties are injected. Overrides call the base first.
        /// </summary>
        public virtual void Initialize()
        {
            if (this is ISubscriber)
            {
                EventAggregator.SubscribeEvent(this);
            }
        }

        /// <summary>
        /// Hands the event to its subscribers.
        /// </summary>
        public void PublishEvent<T>(T evt)
        {
            EventAggregator.PublishEvent(evt);
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            DisposeManaged();
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases what the view model holds. Overrides detach their own handlers and then call
        /// the base, which detaches the bound views.
        /// </summary>
        protected virtual void DisposeManaged()
        {
            ClearPropertyChangedHandlers();
        }
    }
}
