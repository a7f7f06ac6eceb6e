/*
 * Tool pane view model that follows the active workspace document: Initialize sets a localized
 * pane title and a fixed content id, and each ActiveDocumentChangedEvent replaces Document with
 * the event's new document, raising change notification through SetProperty.
 */
using Telvatec.Syretia.Cad.Contract;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;

// ReSharper disable once CheckNamespace
namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CadTreeToolViewModel : WorkspaceToolViewModel, ISubscriber<ActiveDocumentChangedEvent>
    {
        public override void Initialize()
        {
            base.Initialize();

            PaneTitle = Localizer.GetLocalizedStringFromResource("UIResources", "CadTree");
            ContentId = nameof(CadTreeToolViewModel);
        }

        private WorkspaceDocumentViewModel _document;

        public WorkspaceDocumentViewModel Document
        {
            get => _document;
            set => SetProperty(ref _document, value);
        }

        public void OnEventHandler(ActiveDocumentChangedEvent e)
        {
            // The new document is taken as given, even when it is null.
            Document = e.NewDocument;
        }
    }
}
