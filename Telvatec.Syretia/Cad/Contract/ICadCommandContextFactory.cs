using System;

namespace Telvatec.Syretia.Cad.Contract
{
    public interface ICadCommandContextFactory
    {
        /// <summary>
        /// Creates the command context of one document version.
        /// </summary>
        ICadCommandContext CreateCadCommandContext(Guid documentVersionGuid);
    }
}
