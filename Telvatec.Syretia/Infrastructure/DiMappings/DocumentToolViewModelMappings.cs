/*
 * Registers six tool view models under the common WorkspaceToolViewModel base, each one transient.
 * If any binding throws, the error is displayed and the remaining bindings are skipped.
 */
using System;

using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;
using Telvatec.Syretia.Ui.ViewModels.ProjectExplorerViewModels;

using Ninject.Modules;


namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    public class DocumentToolViewModelMappings
        : NinjectModule
    {
        public override void Load()
        {
            try
            {
                // With several bindings for one service, a single Get of WorkspaceToolViewModel is
                // ambiguous. Requesting all of them, for example through an IEnumerable injection,
                // yields one new instance of each type.
                Bind<WorkspaceToolViewModel>()
                    .To<CadTreeToolViewModel>();

                Bind<WorkspaceToolViewModel>()
                    .To<CommandPromptToolViewModel>();

                Bind<WorkspaceToolViewModel>()
                    .To<ProjectExplorerViewModel>();

                Bind<WorkspaceToolViewModel>()
                    .To<CharacteristicListViewModel>();

                Bind<WorkspaceToolViewModel>()
                    .To<CharacteristicDetailsViewModel>();

                Bind<WorkspaceToolViewModel>()
                    .To<CompareToolViewModel>();
            }
            catch (BadImageFormatException ex)
            {
                SharedServices.DisplayException(ex, "Bad image format exception");
            }
            catch (Exception ex)
            {
                SharedServices.DisplayException(ex, "Fatal exception");
            }
        }
    }
}
