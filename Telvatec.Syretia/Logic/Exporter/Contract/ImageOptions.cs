using System;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Contains settings for a bitmap
    /// </summary>
    public class ImageOptions : IEquatable<ImageOptions>
    {
        /// <summary>
        /// The bitmaps width in pixel
        /// </summary>
        public uint Width { get; set; }

        /// <summary>
        /// The bitmaps height in pixel
        /// </summary>
        public uint Height { get; set; }

        /// <summary>
        /// The bitmaps depth
        /// </summary>
        public uint Bit { get; set; } = 24;

        /// <summary>
        /// The factor for anti-aliasing.
        /// </summary>
        public double SupersamplingFactor { get; set; } = 2;

        /// <summary>
        /// The method for anti-aliasing
        /// </summary>
        public RasterImageRescaleEnum SupersamplingAlgorithm { get; set; } =
            RasterImageRescaleEnum.InParallel;

        /// <summary>
        /// Describes if the Raster is used for background or for stamps.
        /// </summary>
        public RasterExportMode Mode { get; set; }

        /// <summary>
        /// Equal only when all six properties match. SupersamplingFactor uses double.Equals, so NaN
        /// equals NaN, unlike ==.
        /// </summary>
        public bool Equals(ImageOptions other)
        {
            if (other == null)
            {
                return false;
            }

            if (Width.Equals(other.Width))
            {
                if (Height.Equals(other.Height))
                {
                    if (Bit.Equals(other.Bit))
                    {
                        if (SupersamplingFactor.Equals(other.SupersamplingFactor))
                        {
                            if (SupersamplingAlgorithm.Equals(other.SupersamplingAlgorithm))
                            {
                                if (Mode.Equals(other.Mode))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // A null or non-ImageOptions argument becomes null through the as-cast and yields
            // false.
            return Equals(obj as ImageOptions);
        }

        public override int GetHashCode()
        {
            // Hashes only Width, Height and Bit, which Equals also compares, so equal options hash
            // alike. Options that differ only in supersampling or Mode, e.g. two 1920x1080 24-bit
            // rasters, share a hash.
            return new Tuple<uint, uint, uint>(Width, Height, Bit).GetHashCode();
        }
    }
}
