/*
 * Loads every characteristic class together with its localized properties by running the query
 * through the database context proxy, and writes a trace entry on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Data.DatabaseContext;
using Microsoft.EntityFrameworkCore;

namespace Telvatec.Syretia.Logic
{
    public class CharacteristicClassLogic : ICharacteristicClassLogic
    {
        private readonly ILogging _logger;
        private readonly DatabaseContextProxy _databaseContextProxy;

        public CharacteristicClassLogic(
            ILogging logger,
            DatabaseContextProxy databaseContextProxy)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _databaseContextProxy = databaseContextProxy ?? throw new ArgumentNullException(nameof(databaseContextProxy));
        }

        public ICollection<CharacteristicClass> Get()
        {
            _logger.Trace(nameof(this.Get));

            // ToList runs the query inside the delegate, so the returned list does not depend on
            // the context afterwards; Include loads the localized properties in the same query.
            return _databaseContextProxy.ExecuteDbFunc(
                (DatabaseContext context) => context.CharacteristicClasses
                    .Include(c => c.LocalizedProperties)
                    .ToList());
        }
    }
}
