using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// A stamp with its drawing field, its position and target in model space and its image files.
    /// </summary>
    public class StampModel
    {
        public Guid Id { get; set; }
        public Guid CompareSourceId { get; set; }
        public string Text { get; set; }
        public Coordinate Field { get; set; }
        public Point3D Position { get; set; }
        public Point3D Target { get; set; }
        public Point3D EffectiveTarget { get; set; }
        public List<Point3D> DestinationBounds { get; set; }
        public IEnumerable<string> StampGraphicFiles { get; set; }
        public ParamsModelExtent ViewExtents { get; set; }
    }
}
