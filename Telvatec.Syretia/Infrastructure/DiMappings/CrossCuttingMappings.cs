/*
 * Registers logging, event aggregation, localization, settings and generic tree nodes. The event
 * aggregator, localizer and settings manager are one instance per kernel, while loggers and tree
 * nodes are created per request.
 */
using System;

using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.Localization;
using Telvatec.Syretia.CrossCutting.NLogging;
using Telvatec.Syretia.CrossCutting.Settings;
using Ninject.Modules;


namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    public class CrossCuttingMappings
        : NinjectModule
    {
        public override void Load()
        {
            try
            {
                // Each logger gets the full name of the type it is injected into. For example, a
                // logger injected into SettingsManager receives
                // "Telvatec.Syretia.CrossCutting.Settings.SettingsManager". A logger resolved
                // straight from the kernel has no parent context, so the argument is null.
                Bind<ILogging>()
                    .To<NLogging>()
                    .WithConstructorArgument("className", x => x.Request.ParentContext?.Plan?.Type.FullName);

                Bind<IEventAggregator>()
                    .To<EventAggregator>()
                    .InSingletonScope();

                Bind<ILocalization>()
                    .To<Localizer>()
                    .InSingletonScope()
                    .WithConstructorArgument("resourceRootPath", "Telvatec.Syretia.CrossCutting.Resources")
                    .WithConstructorArgument("defaultResource", "Common");

                Bind<ISettingsManager>()
                    .To<SettingsManager>()
                    .InSingletonScope()
                    .WithConstructorArgument("configDirOverride", (object)null);

                // Open generic binding: a request for ITreeNode<X> with any X builds a new
                // TreeNode<X>.
                Bind(typeof(ITreeNode<>))
                    .To(typeof(TreeNode<>));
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
