using System.Collections.Generic;

namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// Content of an *.icp file.
    /// </summary>
    public class File
    {
        /// <summary>
        /// Path of the *.icp file.
        /// </summary>
        public string FileName { get; set; }

        public int FileVersion { get; set; }

        /// <summary>
        /// Path of the drawing the characteristics belong to.
        /// </summary>
        public string DrawingFileName { get; set; }

        public bool IsFromDemoVersion { get; set; }

        public string DrawingFileHashCode { get; set; }

        public double RasterImageRotationAngle { get; set; }

        public FileHeader Header { get; set; }

        public DrawingFrameData DrawingFrameData { get; set; }

        public string GraphicFileName { get; set; }

        public int LastUsedFeatureId { get; set; }

        public double LastUsedStampIndex { get; set; }

        public int CharacteristicsCount { get; set; }

        public IList<IcpCharacteristic> Characteristics { get; set; }
    }
}
