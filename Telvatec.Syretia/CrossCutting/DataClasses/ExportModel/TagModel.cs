/*
 * Data holder for a characteristic tag in the export model, with its colour given as text and an
 * integer priority.
 */
using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// A characteristic tag, localized.
    /// </summary>
    public class TagModel
    {
        public Guid Id { get; set; }
        public string FriendlyName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ColorString { get; set; }
        public int Priority { get; set; }
    }
}
