/*
 * Holds the camera of a view on a characteristic: eye position, target, up vector, field size and
 * whether the projection is perspective.
 */
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// View on a characteristic.
    /// </summary>
    public class ViewParameter
    {
        public int Flags { get; set; }

        public Point3D Position { get; set; }

        public Point3D Target { get; set; }

        public Point3D VectorUp { get; set; }

        public double FieldWidth { get; set; }

        public double FieldHeight { get; set; }

        public bool IsPespective { get; set; }
    }
}
