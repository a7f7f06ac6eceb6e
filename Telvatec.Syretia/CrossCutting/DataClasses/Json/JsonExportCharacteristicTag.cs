/*
 * Holds one characteristic tag of the JSON export as plain settable data: a Guid id and three
 * strings, without logic.
 */
using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// An exported characteristic tag, localized.
    /// </summary>
    public class JsonExportCharacteristicTag
    {
        public Guid Id { get; set; }
        public string FriendlyName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
