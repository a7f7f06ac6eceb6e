using Ninject;
using Ninject.Modules;
using Ninject.Parameters;

namespace Telvatec.Syretia.Infrastructure
{
    /// <summary>
    /// The one Ninject kernel of the program. The start sets it up with the modules of
    /// Mappings.Mapping before anything is fetched from it.
    /// </summary>
    public static class IocKernel
    {
        private static StandardKernel _kernel;

        public static void Initialize(params INinjectModule[] modules)
        {
            _kernel = new StandardKernel(modules);
        }

        public static T Get<T>()
        {
            return _kernel.Get<T>();
        }

        /// <summary>
        /// Fetches T and hands the value to the constructor parameter of that name.
        /// </summary>
        public static T GetWithConstructorArgument<T>(string name, object value)
        {
            return _kernel.Get<T>(new ConstructorArgument(name, value));
        }
    }
}
