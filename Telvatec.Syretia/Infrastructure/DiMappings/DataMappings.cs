/*
 * Wires the data layer: the ICP data converter, master data, the Entity Framework Core context
 * with its options and factory, and the subscriber helper. Contexts are transient and are created
 * through a generated factory. Every context takes its DbContextOptions from one shared
 * DatabaseContextOptions instance.
 */
using System;

using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Data.DatabaseContext.Contract;
using Telvatec.Syretia.Data.IcpDataConverter;
using Telvatec.Syretia.Data.IcpDataConverter.Contract;
using Telvatec.Syretia.Logic;

using Microsoft.EntityFrameworkCore;

using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;


namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    public class DataMappings
        : NinjectModule
    {
        public override void Load()
        {
            try
            {
                Bind<IIcpDataConverter>()
                    .To<IcpDataConverter>();
                
                Bind<IMasterData>()
                    .To<MasterData>()
                    .InSingletonScope();

                // Transient, so each request or factory call yields a separate context.
                Bind<DatabaseContext>()
                    .ToSelf();

                Bind<DatabaseContextProxy>()
                    .ToSelf()
                    .InSingletonScope();

                Bind<IDatabaseData>()
                    .To<DatabaseData>()
                    .InSingletonScope();

                Bind<IDatabaseContextFactory>()
                    .ToFactory();

                Bind<DatabaseContextOptions>()
                    .ToSelf()
                    .InSingletonScope();

                // Ninject keeps a singleton per binding, so binding the interface directly to the
                // class in singleton scope would create a second instance. Forwarding to the
                // kernel keeps one object behind both the class and the interface.
                Bind<IDatabaseContextOptions>()
                    .ToMethod(c => c.Kernel.Get<DatabaseContextOptions>())
                    ;

                // Read from the shared options object each time a context is built, and offered
                // only to DatabaseContext constructors.
                Bind<DbContextOptions>()
                    .ToMethod(c => c.Kernel.Get<DatabaseContextOptions>().Options)
                    .WhenInjectedInto(typeof(DatabaseContext))
                ;
                Bind<ISubscriberHelper>()
                    .To<SubscriberHelper>()
                    .InSingletonScope();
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
