using System;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// A characteristic class, localized.
    /// </summary>
    public class ClassModel
    {
        public Guid Id { get; set; }
        public string FriendlyName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int OldTelvatecId { get; set; }
        public int QdasClass { get; set; }

        /// <summary>
        /// The symbol of the class, the same one the data model gives a characteristic class
        /// with this friendly name.
        /// </summary>
        public string GetSymbol()
        {
            return new CharacteristicClass { FriendlyName = FriendlyName }.GetSymbol();
        }
    }
}
