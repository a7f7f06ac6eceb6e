using System.Windows;

namespace Telvatec.Syretia.Viewer
{
    /// <summary>
    /// Centres of rectangles and sizes, used by the zoom of the document version view.
    /// </summary>
    internal static class GeometryExtensions
    {
        /// <summary>
        /// The centre of the rectangle, e.g. (10,20,30,40) gives (25,40).
        /// </summary>
        public static Point Center(this Rect rect) => new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

        /// <summary>
        /// The centre of an area of this size that starts at the origin.
        /// </summary>
        public static Point Center(this Size size) => new Point(size.Width / 2, size.Height / 2);
    }
}
