/*
 * Keeps the stamp templates of the active project as view models. It rebuilds the whole list when
 * a template is added, deleted or updated, when a project is opened, or when the UI culture
 * changes. The culture subscription is taken in Initialize and released in DisposeManaged, and the
 * other events arrive through the subscriber interfaces. SelectedStampTemplate is kept apart from
 * the list, and a reload does not change it.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Ninject;
using System.Collections.Generic;
using System.Linq;

namespace Telvatec.Syretia.Ui.ViewModels
{
    public class StampTemplatesViewModel : ViewModel,
        ISubscriber<StampTemplateAddedEvent>,
        ISubscriber<StampTemplateDeletedEvent>,
        ISubscriber<StampTemplateUpdatedEvent>,
        ISubscriber<StampTemplatesUpdateEvent>,
        ISubscriber<ProjectOpenedEvent>
    {
        public override void Initialize()
        {
            base.Initialize();

            // Passes the same method that DisposeManaged passes, so the unsubscribe there matches
            // this handler. Without that unsubscribe, the localizer would keep a reference to this
            // view model.
            Localizer.SubscribeCultureChangedEvent(CultureChangedEventHandler);
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            Localizer.UnsubscribeCultureChangedEvent(CultureChangedEventHandler);
        }

        /// <summary>
        /// The event data is ignored, so any culture change leads to a full rebuild.
        /// </summary>
        private void CultureChangedEventHandler(object sender, CultureChangedEventArgs __)
        {
            ReloadStampTemplates();
        }

        [Inject]
        public IDialogService DialogService { get; set; }
        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }
        [Inject]
        public ILogging Logger { get; set; }
        [Inject]
        public IProjectLogic ProjectLogic { get; set; }
        [Inject]
        public IStampTemplateLogic StampTemplateLogic { get; set; }
        [Inject]
        public ILocalization Localizer { get; set; }

        private StampTemplateViewModel _selectedStampTemplate;
        private IReadOnlyList<StampTemplateViewModel> _stampTemplates;

        public IReadOnlyList<StampTemplateViewModel> StampTemplates
        {
            get => _stampTemplates;
            set => SetProperty(ref _stampTemplates, value);
        }

        public StampTemplateViewModel SelectedStampTemplate
        {
            get => _selectedStampTemplate;
            set => SetProperty(ref _selectedStampTemplate, value);
        }

        private void ReloadStampTemplates()
        {
            Logger.Debug();
            var project = ProjectLogic.GetActive();
            // With no active project, the current list stays as it is.
            if (project is null) { return; }

            var stampTemplates = StampTemplateLogic.Get(project.Id);

            // Each template becomes a new view model from the factory, so each reload replaces the
            // list and all of its items.
            StampTemplates = stampTemplates.Select(ViewModelFactory.CreateStampTemplateViewModel).ToList();
        }

        public void OnEventHandler(ProjectOpenedEvent e)
        {
            ReloadStampTemplates();
        }

        public void OnEventHandler(StampTemplateAddedEvent e)
        {
            ReloadStampTemplates();
        }

        public void OnEventHandler(StampTemplateDeletedEvent e)
        {
            ReloadStampTemplates();
        }

        public void OnEventHandler(StampTemplateUpdatedEvent e)
        {
            ReloadStampTemplates();
        }

        /// <summary>
        /// Like the other handlers, this one ignores its event data and rebuilds the full list.
        /// </summary>
        public void OnEventHandler(StampTemplatesUpdateEvent e)
        {
            ReloadStampTemplates();
        }
    }
}
