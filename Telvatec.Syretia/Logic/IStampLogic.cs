using Telvatec.Syretia.CrossCutting.DataModel;
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic
{
    /// <summary>
    /// Interface for logic of stamp operations
    /// </summary>
    public interface IStampLogic
    {
        /// <summary>
        /// Delete specified stamp from DB
        /// </summary>
        /// <param name="stamp">The stamp.</param>
        /// <param name="documentVersion">The document version.</param>
        void Delete(Stamp stamp, DocumentVersion documentVersion);

        /// <summary>
        /// Updates the text of stamp
        /// </summary>
        /// <param name="stamp"></param>
        void UpdateText(Stamp stamp);

        /// <summary>
        /// Gets the stamps.
        /// </summary>
        /// <param name="documentVersion">The document version.</param>
        /// <returns>Stamps</returns>
        ICollection<Stamp> Get(DocumentVersion documentVersion);

        /// <summary>
        /// Find the stamp with this guid.
        /// </summary>
        /// <param name="stampGuid"></param>
        /// <returns>Corresponding stamp if stamp exist otherwise null</returns>
        Stamp Find(Guid stampGuid);
    }
}
