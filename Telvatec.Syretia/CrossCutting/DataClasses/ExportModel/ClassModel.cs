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
        /// The symbol of the class by its friendly name; empty when it has none.
        /// </summary>
        public string GetSymbol()
        {
            return FriendlyName != null && DataModelExtensions.SymbolMap.TryGetValue(FriendlyName, out var symbol) ? symbol : string.Empty;
        }
    }
}
