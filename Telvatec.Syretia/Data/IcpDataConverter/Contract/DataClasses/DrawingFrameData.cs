using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// Drawing frame with its row and column labels.
    /// </summary>
    public class DrawingFrameData
    {
        public bool IsDefined { get; set; }

        public int ColumnCount { get; set; }

        public int RowCount { get; set; }

        /// <summary>
        /// Column labels, separated by spaces, semicolons, commas or tabs.
        /// </summary>
        public string ColumnLabels { get; set; }

        /// <summary>
        /// Row labels, separated by spaces, semicolons, commas or tabs.
        /// </summary>
        public string RowLabels { get; set; }

        public Point3D PointMin { get; set; }

        public Point3D PointMax { get; set; }
    }
}
