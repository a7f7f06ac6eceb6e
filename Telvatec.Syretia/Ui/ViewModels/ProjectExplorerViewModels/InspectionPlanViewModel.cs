/*
 * Represents an inspection plan version in the project explorer. It holds one DocumentViewModel
 * per document version and reports whether it owns the active document. The active plan is cached,
 * filled lazily from the Workspace and replaced through ActivePlan on each
 * ActiveDocumentChangedEvent.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.Events;
using Ninject;

namespace Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels
{
    public class InspectionPlanViewModel : ViewModel, ISubscriber<ActiveDocumentChangedEvent>
    {
        private InspectionPlanVersion _activePlan;
        public ObservableCollection<DocumentViewModel> Documents { get; } = new ObservableCollection<DocumentViewModel>();

        public InspectionPlanViewModel(InspectionPlanVersion inspectionPlanVersion)
        {
            InspectionPlanVersion = inspectionPlanVersion;
        }

        public override void Initialize()
        {
            base.Initialize();
            // ViewModelFactory is an injected property, so injection must happen before Initialize
            // is called.
            if (InspectionPlanVersion.DocumentVersions.NotNullAny())
            {
                Documents.AddRange(InspectionPlanVersion.DocumentVersions.Select(d => ViewModelFactory.CreateDocumentViewModel(d)).ToArray());
            }
        }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        public bool IsActive
        {
            get
            {
                // Filling the cache here assigns the field directly, so no property change is
                // raised. While no plan is cached, the workspace is queried again on each read.
                _activePlan ??= IocKernel.Get<Workspace>()?.ActiveDocument?.DocumentVersion?.InspectionPlanVersion;
                return _activePlan?.Id == InspectionPlanVersion?.Id;
            }
        }

        public InspectionPlanVersion InspectionPlanVersion { get; }
        public InspectionPlanVersion ActivePlan
        {
            get => _activePlan;
            set
            {
                if (SetProperty(ref _activePlan, value))
                {
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        public void OnEventHandler(ActiveDocumentChangedEvent e)
        {
            DocumentVersionViewModel? viewModel = e.NewDocument as DocumentVersionViewModel;
            // A new document that is null or of another type sets ActivePlan to null. That raises
            // IsActive and makes the next read fall back to the workspace.
            ActivePlan = viewModel?.DocumentVersion.InspectionPlanVersion;
        }
    }
}
