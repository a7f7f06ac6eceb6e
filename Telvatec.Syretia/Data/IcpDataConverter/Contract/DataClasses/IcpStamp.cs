/*
 * Holds the stamp placed for one characteristic of an *.icp file: its shape and size, its text and
 * text-height settings, where it sits and where its characteristic sits, its CAD block and its
 * colour.
 */
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// The stamp of a characteristic of an *.icp file.
    /// </summary>
    public class IcpStamp
    {
        public short Type { get; set; }

        public double Radius { get; set; }

        public double Angle { get; set; }

        public short TextHeightOption { get; set; }

        public double TextHeight { get; set; }

        public double TextHeightFactor { get; set; }

        public string Text { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Position is the stamp's own point; CharacteristicPosition is a second point, for the
        /// characteristic the stamp marks.
        /// </summary>
        public Point3D Position { get; set; }

        public Point3D CharacteristicPosition { get; set; }

        public string CadBlockId { get; set; }

        public uint Color { get; set; }

        public uint CharacteristicTypeId { get; set; }

        public uint Form { get; set; }
    }
}
