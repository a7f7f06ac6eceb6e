using System;

using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.Ui.ViewModels.ToolManager;
using Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools;

using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;


namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    public class ViewModelMappings
        : NinjectModule
    {
        public override void Load()
        {
            try
            {
                // The main window, the dialog service, the tool manager and the filter of the
                // toolbar exist once; every one who asks for them gets the same instance.
                Bind<Workspace>()
                    .ToSelf()
                    .InSingletonScope();

                Bind<IDialogService>()
                    .To<DialogService>()
                    .InSingletonScope();

                Bind<IViewModelFactory>()
                    .ToFactory();

                // The factory hands out the export dialog by its interface.
                Bind<IExportInspectionPlanViewModel>()
                    .To<ExportInspectionPlanViewModel>();

                Bind<ToolManager>()
                    .ToSelf()
                    .InSingletonScope();

                Bind<FilterPopupViewModel>()
                    .ToSelf()
                    .InSingletonScope();

                Bind<UiFilter>()
                    .ToSelf()
                    .InSingletonScope();

                Bind<MainInfoBarViewModel>()
                    .ToSelf()
                    .InSingletonScope();

                // The concrete master data is the same instance as the bound interface.
                Bind<MasterData>()
                    .ToMethod(context => (MasterData)context.Kernel.Get<IMasterData>());

                // The tool manager takes all tools as an array; the "None" tool is the one it
                // falls back to.
                Bind<ToolBase>().To<NoneTool>();
                Bind<ToolBase>().To<SelectionTool>();
                Bind<ToolBase>().To<StampTool>();
                Bind<ToolBase>().To<AnnotationTool>();
                Bind<ToolBase>().To<AddTagTool>();
                Bind<ToolBase>().To<CenterPointTool>();
                Bind<ToolBase>().To<ClickOrderTool>();
                Bind<ToolBase>().To<MergeSelectionTool>();
                Bind<ToolBase>().To<MoveDocumentTool>();
                Bind<ToolBase>().To<ZoomWindowTool>();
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
