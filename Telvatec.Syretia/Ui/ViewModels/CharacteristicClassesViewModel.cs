/*
 * Keeps a list of characteristic class view models in step with the active project. Initialize
 * loads it for whatever project is active, and project opened and closed events reload it. With no
 * project the list is empty rather than null. Each reload builds a new list through the view model
 * factory and replaces Classes as a whole, so bindings see one property change.
 */
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.Events;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using JetBrains.Annotations;
using Ninject;
using Ninject.Parameters;

// ReSharper disable once CheckNamespace
namespace Telvatec.Syretia.Ui.ViewModels
{
    public class CharacteristicClassesViewModel : ViewModel,
        ISubscriber<ProjectOpenedEvent>, 
        ISubscriber<ProjectClosedEvent>
    {
        private IReadOnlyList<CharacteristicClassViewModel> _classes;

        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public IViewModelFactory ViewModelFactory { get; set; }

        [Inject]
        public ICharacteristicClassLogic CharacteristicClassLogic { get; set; }

        [Inject]
        public IProjectLogic ProjectLogic { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            ReloadClasses(ProjectLogic.GetActive());
        }

        public IReadOnlyList<CharacteristicClassViewModel> Classes
        {
            get => _classes;
            set => SetProperty(ref _classes, value);
        }

        private void ReloadClasses([CanBeNull] Project project)
        {
            Logger.Debug(nameof(ReloadClasses));

            // The project only decides between an empty and a loaded list; the classes come from
            // CharacteristicClassLogic.Get() without the project being passed.
            Classes = project != null
                ? CharacteristicClassLogic.Get().Select(ViewModelFactory.CreateCharacteristicClassViewModel).ToList()
                : new List<CharacteristicClassViewModel>();
        }

        public void OnEventHandler(ProjectOpenedEvent e) => ReloadClasses(e.Project);

        /// <summary>
        /// Closing clears the list by reloading with no project.
        /// </summary>
        public void OnEventHandler(ProjectClosedEvent e) => ReloadClasses(null);
    }
}
