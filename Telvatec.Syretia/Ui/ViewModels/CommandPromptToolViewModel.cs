/*
 * Tool pane for the command prompt that follows the active workspace document and shows a
 * localized pane title. It subscribes to the event aggregator in its constructor and takes each
 * new document from ActiveDocumentChangedEvent. The title is set in Initialize and again on every
 * culture change.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CommandPromptToolViewModel : WorkspaceToolViewModel, ISubscriber<Events.ActiveDocumentChangedEvent>
    {
        #region Constructor

        public CommandPromptToolViewModel(IEventAggregator eventAggregator)
        {
            eventAggregator.SubscribeEvent(this);
            ContentId = nameof(CommandPromptToolViewModel);
        }

        #endregion Constructor

        #region Initialize

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();
            UpdateLocalizedProperties();
        }

        #endregion Initialize

        #region Fields

        private WorkspaceDocumentViewModel _document;

        #endregion Fields

        #region Properties

        public WorkspaceDocumentViewModel Document
        {
            get { return _document; }

            set
            {
                // Setting the same document again raises no notification.
                if (value == _document)
                    return;

                _document = value;
                OnPropertyChanged(nameof(Document));
            }
        }

        #endregion Properties

        #region Methods

        private void UpdateLocalizedProperties()
        {
            // Read from the UIResources resource for the current culture.
            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CommandPrompt");
        }

        /// <inheritdoc />
        protected override void OnCultureChanged(object sender, CultureChangedEventArgs args)
        {
            UpdateLocalizedProperties();
        }

        #endregion Methods

        #region Events

        public void OnEventHandler(Events.ActiveDocumentChangedEvent e)
        {
            Document = e.NewDocument;
        }

        #endregion Events
    }
}
