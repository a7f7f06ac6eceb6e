/*
 * Mutable point or vector whose addition and subtraction build a new instance, leaving both
 * operands unchanged.
 */
using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A point or vector in drawing coordinates.
    /// </summary>
    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public static Point3D operator +(Point3D a, Point3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Point3D operator -(Point3D a, Point3D b) => new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>
        /// Distance from the origin.
        /// </summary>
        public double Length()
        {
            // Example: (3, 4, 0) gives sqrt(9 + 16 + 0) = 5; applied to a - b it yields the
            // distance of two points.
            return Math.Sqrt((X * X) + (Y * Y) + (Z * Z));
        }

        public override string ToString()
        {
            // Components follow the current culture, so 1.5 may show as 1,5.
            return $"{X}, {Y}, {Z}";
        }
    }
}
