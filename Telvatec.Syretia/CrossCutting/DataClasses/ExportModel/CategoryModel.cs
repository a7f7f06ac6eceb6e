/*
 * Data holder for a special category in the export model, linked to a stamp template by its id.
 */
using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// A special category, localized.
    /// </summary>
    public class CategoryModel
    {
        public Guid Id { get; set; }
        public string FriendlyName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid StampTemplateId { get; set; }
    }
}
