using Ninject;
using Telvatec.Syretia.CrossCutting.Common;

namespace Telvatec.Syretia.Ui.ViewModels.BaseClasses
{
    /// <summary>
    /// A document pane of the workspace. Its title follows the culture of the program.
    /// </summary>
    public abstract class WorkspaceDocumentViewModel : ViewModel
    {
        private string _contentId;
        private string _paneTitle;

        [Inject]
        public ILocalization Localizer { get; set; }

        [Inject]
        public ILogging Logger { get; set; }

        /// <summary>
        /// The id under which the docking layout stores the pane.
        /// </summary>
        public string ContentId
        {
            get => _contentId;
            set => SetProperty(ref _contentId, value);
        }

        public string PaneTitle
        {
            get => _paneTitle;
            set => SetProperty(ref _paneTitle, value);
        }

        public override void Initialize()
        {
            base.Initialize();
            Localizer.SubscribeCultureChangedEvent(OnCultureChanged);
        }

        /// <summary>
        /// Called after the culture changed; refreshes all bindings of the pane. Panes with
        /// localized texts of their own set them anew.
        /// </summary>
        protected virtual void OnCultureChanged(object sender, CultureChangedEventArgs args)
        {
            OnPropertyChanged((string)null);
        }

        protected override void DisposeManaged()
        {
            Localizer.UnsubscribeCultureChangedEvent(OnCultureChanged);
            base.DisposeManaged();
        }
    }
}
