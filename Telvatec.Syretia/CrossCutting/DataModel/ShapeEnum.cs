namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Border shape of an annotation. The value is the number of polygon sides; a negative value
    /// turns the polygon by half a step, so an edge rather than a corner is at the top.
    /// </summary>
    public enum ShapeEnum
    {
        Triangle = 3,
        TriangleR = -3,
        Rectangle = 4,
        RectangleInverted = -4,
        Pentagon = 5,
        PentagonR = -5,
        Hexagon = 6,
        HexagonR = -6,
        Heptagon = 7,
        HeptagonR = -7,
        Octagon = 8,
        OctagonR = -8,
        /// <summary>
        /// Drawn as polygon with this many sides.
        /// </summary>
        Ellipse = 72
    }
}
