namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Bounds of a drawing's model space and the rotation of its view in degrees.
    /// </summary>
    public class ParamsModelExtent
    {
        public double MinX { get; set; }

        public double MinY { get; set; }

        public double MinZ { get; set; }

        public double MaxX { get; set; }

        public double MaxY { get; set; }

        public double MaxZ { get; set; }

        public double RotationAngle { get; set; }
    }
}
