using Ninject;
using Telvatec.Syretia.CrossCutting.Common;

namespace Telvatec.Syretia.Ui.ViewModels.BaseClasses
{
    /// <summary>
    /// A tool pane of the workspace, docked beside the documents. Its title follows the culture of
    /// the program.
    /// </summary>
    public abstract class WorkspaceToolViewModel : ViewModel
    {
        private string _contentId;
        private string _paneTitle;
        private string _iconSourceString;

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

        /// <summary>
        /// The path of the pane's icon in the resources.
        /// </summary>
        public string IconSourceString
        {
            get => _iconSourceString;
            set => SetProperty(ref _iconSourceString, value);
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
