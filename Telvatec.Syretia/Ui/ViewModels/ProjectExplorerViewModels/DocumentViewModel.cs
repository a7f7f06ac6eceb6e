/*
 * Represents one document version in the project explorer. It works out whether this document is
 * the active one and whether a compare can start from it. IsActive compares ids against a cached
 * active document. That cache is read lazily from the Workspace and replaced on each
 * ActiveDocumentChangedEvent. SelectCompareCommand opens a dialog built by the injected factory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels
{
    public class DocumentViewModel : ViewModel, ISubscriber<ActiveDocumentChangedEvent>
    {
        private DocumentVersion _document;
        private DocumentVersion _activeDocument;

        public DocumentViewModel(DocumentVersion documentVersion)
        {
            _document = documentVersion;

            // Whether the command can run is decided by CanStartCompare, which rebuilds the
            // comparison list every time it is queried.
            SelectCompareCommand = new DirectCommand(SelectSourceDocument, _ => CanStartCompare);
        }

        [Inject]
        public IInspectionPlanVersionLogic InspectionPlanVersionLogic { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }
        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }
        [Inject]
        public IDialogService DialogService { get; set; }

        public DocumentVersion Document
        {
            get => _document;
            set
            {
                // IsActive is raised only on a real change, because the active state depends on
                // this document's id.
                if (!SetProperty(ref _document, value))
                {
                    return;
                }
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public ICommand SelectCompareCommand { get; }

        public ICollection<InspectionPlanVersion> InspectionPlanVersionsForComparison
        {
            get
            {
                // A new list is built on every read, so it always reflects the current active
                // project and setting.
                return GetInspectionPlanVersionsForComparison().ToList();
            }
        }
        private IEnumerable<InspectionPlanVersion> GetInspectionPlanVersionsForComparison()
        {
            if (ProjectLogic.ActiveProject == null)
            {
                yield break;
            }

            // Plan versions without any document versions are skipped. The order returned by Get
            // decides which plans count as before or after this document's plan.
            foreach (InspectionPlanVersion inspectionPlanVersion in InspectionPlanVersionLogic
                         .Get(ProjectLogic.ActiveProject)
                         .Where(i => i.DocumentVersions.Any()))
            {
                // Example: with plans A, B, C and this document in B, the result is [A] when the
                // setting is off and [A, C] when it is on. B itself is never returned.
                if (inspectionPlanVersion.Id == Document.InspectionPlanVersionId)
                {
                    if (SettingsManager.Settings.AllowCompareWithNewerVersions.Value)
                    {
                        continue;
                    }

                    break;
                }

                yield return inspectionPlanVersion;
            }
        }

        public bool CanStartCompare
        {
            get
            {
                Workspace workspace = IocKernel.Get<Workspace>();
                // A missing workspace gives false through the == true comparison. An empty
                // document list passes the All check.
                return workspace?.Documents.All(vm => !vm.IsComparing) == true && InspectionPlanVersionsForComparison.Any();
            }
        }

        private void SelectSourceDocument(object obj)
        {
            SelectCompareDocumentVersionViewModel dialogViewModel = ViewModelFactory.CreateSelectCompareDocumentVersion(this);
            DialogService.ShowCustomDialog(dialogViewModel);
        }

        public bool IsActive
        {
            get
            {
                // The workspace is consulted only while the cache is null, so it is queried again
                // on each read until an active document exists.
                _activeDocument ??= IocKernel.Get<Workspace>()?.ActiveDocument?.DocumentVersion;
                return _activeDocument?.Id == Document?.Id;
            }
        }

        public void OnEventHandler(ActiveDocumentChangedEvent e)
        {
            // A new document of any other type clears the cache, so the next IsActive read goes
            // back to the workspace.
            _activeDocument = (e.NewDocument as DocumentVersionViewModel)?.DocumentVersion;
            OnPropertyChanged(nameof(IsActive));
        }
    }
}
