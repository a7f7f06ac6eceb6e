/*
 * Collects the six binding modules into one array for loading into a kernel.
 */
using Ninject.Modules;

namespace Telvatec.Syretia.Infrastructure.DiMappings
{
    public static class Mappings
    {
        public static INinjectModule[] Mapping
        {
            get
            {
                // Each read builds a new array holding new module instances.
                return new INinjectModule[]
                    {
                        new CrossCuttingMappings(),
                        new DataMappings(),
                        new VersionManagementMappings(),
                        new CadMappings(),
                        new ViewModelMappings(), 
                        new DocumentToolViewModelMappings()
                    };
            }
        }
    }

}
