using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// A drawing with its characteristics and the extents of its model space.
    /// </summary>
    public class DocumentModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public CharacteristicModel[] Characteristics { get; set; }
        public ParamsModelExtent Extents { get; set; }
    }
}
