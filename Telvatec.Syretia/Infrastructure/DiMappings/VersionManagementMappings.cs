/*
 * Registers the application logic: CAD commands and their factory, project, version,
 * characteristic, stamp and selection logic, data analysis and loading, tolerance tables, start
 * parameters, comparison, the license client, import filters and exporters. Most services are
 * singletons shared by every consumer. CAD commands, the regex parser, the characteristic creator,
 * compare logic, import filters and exporters are created per request. Import filters and
 * exporters are registered as several implementations of one interface each. An exception while
 * binding is shown in a message box, and the later bindings are skipped.
 */
using System;

using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.CadCommands;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.Exporter;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses;

using Telvatec.Syretia.Logic.ToleranceTableService;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Logic.StartParameterProcessor;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;

using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;


namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    public class VersionManagementMappings
        : NinjectModule
    {
        public override void Load()
        {
            try
            {
                // Transient. The ToFactory binding below generates a proxy whose methods resolve
                // their results from the kernel on each call.
                Bind<ICadCommands>()
                    .To<CadCommands>();

                Bind<ICadCommandsScoper>()
                    .To<CadCommandsScoper>()
                    .InSingletonScope();

                Bind<ICadCommandsFactory>()
                    .ToFactory();

                Bind<IProjectLogic>()
                    .To<ProjectLogic>()
                    .InSingletonScope();

                Bind<IInspectionPlanVersionLogic>()
                    .To<InspectionPlanVersionLogic>()
                    .InSingletonScope();

                Bind<IDocumentVersionLogic>()
                    .To<DocumentVersionLogic>()
                    .InSingletonScope();

                Bind<ICharacteristicTagLogic>()
                    .To<CharacteristicTagLogic>()
                    .InSingletonScope();

                Bind<ICharacteristicClassLogic>()
                    .To<CharacteristicClassLogic>()
                    .InSingletonScope();

                Bind<ISpecialCategoryLogic>()
                    .To<SpecialCategoryLogic>()
                    .InSingletonScope();

                Bind<IStampLogic>()
                    .To<StampLogic>()
                    .InSingletonScope();

                Bind<IStampTemplateLogic>()
                    .To<StampTemplateLogic>()
                    .InSingletonScope();

                Bind<ICharacteristicLogic>()
                    .To<CharacteristicLogic>()
                    .InSingletonScope();

                // Ninject binds an unregistered concrete class to itself implicitly, but
                // transiently. This explicit binding makes all consumers share one
                // SelectionService, and the same holds for Commander below.
                Bind<SelectionService>()
                    .ToSelf()
                    .InSingletonScope();

                Bind<IUiAccessLogic>()
                    .To<UiAccessLogic>()
                    .InSingletonScope();

                Bind<IRegexParser>()
                    .To<RegexParser>();

                Bind<IDataAnalyzer>()
                    .To<DataAnalyzer>()
                    .InSingletonScope();

                Bind<IDatabaseLoader>()
                    .To<DatabaseLoader>()
                    .InSingletonScope();

                Bind<ICharacteristicCreatorSettings>()
                    .To<CharacteristicCreatorSettings>()
                    .InSingletonScope();

                Bind<ICharacteristicCreatorFillProperties>()
                    .To<CharacteristicCreatorFillProperties>()
                    .InSingletonScope();

                Bind<ICharacteristicCreator>()
                    .To<CharacteristicCreator>();

                Bind<Commander>()
                    .ToSelf()
                    .InSingletonScope();

                Bind<IToleranceTableService>()
                    .To<ToleranceTableService>()
                    .InSingletonScope();

                Bind<ICharacteristicNumberService>()
                    .To<CharacteristicNumberService>()
                    .InSingletonScope();

                Bind<IStartParameterProcessor>()
                    .To<StartParameterProcessor>()
                    .InSingletonScope();

                Bind<ICompareLogic>()
                    .To<CompareLogic>();

                // Constructor arguments are matched by parameter type. Any ObservableValue<string>
                // parameter gets LicenseServerUrl from the settings singleton, read when this
                // singleton is first resolved. Any LicenseMode parameter gets Client.
                Bind<ILicenseChecker>()
				    .To<LicenseCheckerClient>()
                    .InSingletonScope()
                    .WithConstructorArgument(typeof(ObservableValue<string>),x =>x.Kernel.Get<ISettingsManager>().Settings.LicenseServerUrl)
                    .WithConstructorArgument(typeof(LicenseMode), LicenseMode.Client);

                // Two filters share IImportFilter, so a single Get of IImportFilter is ambiguous.
                // They can only be resolved together as a collection, with one new instance of
                // each.
                Bind<IImportFilter>().To<PdfConverter>();
                Bind<IImportFilter>().To<MultiLayoutImport>();
                Bind<ITargetExporter>().To<TargetExporter>();

                // Seven exporters share IExporter in the same way, each one transient.
                // TargetExporter above is the only ITargetExporter.
                Bind<IExporter>().To<JsonExporter>();
                Bind<IExporter>().To<PdfExporter>();
                Bind<IExporter>().To<SvgExporter>();
                Bind<IExporter>().To<GraphicsExporter>();
                Bind<IExporter>().To<DfdExporter>();
                Bind<IExporter>().To<ExcelExporter>();
                Bind<IExporter>().To<CsvExporter>();
            }
            catch (BadImageFormatException ex)
            {
                // The callback for the license server URL runs at resolution, not here. Only
                // failures raised while registering reach these handlers.
                SharedServices.DisplayException(ex, "Bad image format exception");
            }
            catch (Exception ex)
            {
                SharedServices.DisplayException(ex, "Fatal exception");
            }
        }
    }
}
