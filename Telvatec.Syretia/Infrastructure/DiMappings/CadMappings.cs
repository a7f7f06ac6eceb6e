/*
 * Registers the CAD layer's services with a Ninject kernel. The CAD kernel and resources are one
 * shared instance each. Command contexts, document renderers, tree renderers and documents are
 * built anew on each request, either directly or through generated factory interfaces. An
 * exception while binding is shown in a message box and then swallowed, so the bindings after the
 * failing one are not registered.
 */
using System;

using Telvatec.Syretia.Cad;
using Telvatec.Syretia.Cad.Contract;

using Ninject;
using Ninject.Activation;
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Ninject.Syntax;

namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    public class CadMappings
        : NinjectModule
    {
        public override void Load()
        {
            try
            {
                Bind<ICadKernel>()
                    .To<CadKernel>()
                    .InSingletonScope();

                Bind<ICadResources>()
                    .To<CadResources>()
                    .InSingletonScope();

                // ToFactory generates a proxy for this interface whose methods ask the kernel for
                // their return types on every call, so each call builds a new transient object.
                Bind<ICadCommandContextFactory>()
                    .ToFactory();

                Bind<ICadCommandContext>()
                    .To<CadCommandContext>();

                Bind<ICadDocumentRendererFactory>()
                    .ToFactory();

                Bind<ICadDocumentRenderer>()
                    .To<CadDocumentRenderer>();

                Bind<ICadDocumentTreeRendererFactory>()
                    .ToFactory();

                Bind<ICadDocumentTreeRenderer>()
                    .To<CadDocumentTreeRenderer>();

                Bind<ICadDocument>()
                    .To<CadDocument>();

                Bind<ICadDocumentFactory>()
                    .ToFactory();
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
