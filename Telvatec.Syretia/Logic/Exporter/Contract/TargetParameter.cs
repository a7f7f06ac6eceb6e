using System;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.Exporter.Contract.Enums;

namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Target parameters for exporter
    /// </summary>
    public class TargetParameter : IEquatable<TargetParameter>
    {
        /// <summary>
        /// Format / FileExtension
        /// </summary>
        public string Format { get; set; }

        public bool ExportOnSaveOnly { get; set; }

        /// <summary>
        /// File encoding
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// The Language
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// path to export to
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The Dfd header part of the export
        /// </summary>
        public DfdHeader DfdHeader { get; set; }

        /// <summary>
        /// The settings for csv if csv is the targetformat
        /// </summary>
        public CsvHeader CsvHeader { get; set; }

        /// <summary>
        /// If a raster is exported, this describes the resolution and bit depth
        /// </summary>
        public ImageOptions ImageOptions { get; set; }

        /// <summary>
        /// If a raster is exported the stamp images, this describes the resolution and bit depth
        /// </summary>
        public ImageOptions StampImageOptions { get; set; }

        /// <summary>
        /// Gets or sets the color option.
        /// </summary>
        /// <value>
        /// The color option.
        /// </value>
        public ExportColorFilterEnum ColorOption { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public string Mode { get; set; }

        /// <summary>
        /// Gets or sets the template path.
        /// </summary>
        /// <value>
        /// The template path.
        /// </value>
        public string TemplatePath { get; set; }

        /// <summary>
        /// For export of former states of an element
        /// </summary>
        public ExportHints ExportHint { get; set; }

        /// <summary>
        /// For a DFQ-export it can set if all versions should be exported or just the last one
        /// </summary>
        public InspectionPlanVersionExportMode InspectionPlanVersionExportMode { get; set; }

        /// <summary>
        /// To apply further constraints on the data to export
        /// </summary>
        public ExportFilterNode Filter { get; set; }

        /// <summary>
        /// To apply annotations to the export
        /// </summary>
        public bool? ExportAnnotations { get; set; }

        /// <summary>
        /// MemberwiseClone copies references, so DfdHeader, CsvHeader, both ImageOptions and Filter
        /// stay shared with the original, and changing one through the copy changes the original
        /// too. Because the headers compare by reference, a fresh copy equals its source.
        /// </summary>
        public TargetParameter ShallowCopy()
        {
            return (TargetParameter)MemberwiseClone();
        }

        /// <summary>
        /// String fields use ordinal, case-sensitive comparison, so a Format of "PDF" and one of
        /// "pdf" make the parameters unequal.
        /// </summary>
        public bool Equals(TargetParameter other)
        {
            if (other == null)
            {
                return false;
            }

            // DfdHeader and CsvHeader do not override Equals, so static Equals treats them as
            // equal only when both are null or the same instance. ImageOptions compares by value
            // through its own overrides.
            if (string.Equals(Format, other.Format) &&
                string.Equals(Encoding, other.Encoding) &&
                string.Equals(LanguageCode, other.LanguageCode) &&
                string.Equals(Path, other.Path) &&
                Equals(DfdHeader, other.DfdHeader) &&
                Equals(CsvHeader, other.CsvHeader) &&
                Equals(ImageOptions, other.ImageOptions) &&
                Equals(StampImageOptions, other.StampImageOptions))
            {
                if (ColorOption.Equals(other.ColorOption))
                {
                    if (string.Equals(Mode, other.Mode))
                    {
                        if (string.Equals(TemplatePath, other.TemplatePath))
                        {
                            if (ExportHint.Equals(other.ExportHint))
                            {
                                if (InspectionPlanVersionExportMode.Equals(other.InspectionPlanVersionExportMode))
                                {
                                    if (Equals(ExportOnSaveOnly, other.ExportOnSaveOnly) &&
                                        ExportAnnotations == other.ExportAnnotations &&
                                        Equals(Filter, other.Filter))
                                    {
                                        return true;
                                    }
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
            return Equals(obj as TargetParameter);
        }

        /// <summary>
        /// Combines some values to generate a hashcode
        /// </summary>
        /// <returns>hashcode</returns>
        public override int GetHashCode()
        {
            // Hashes only Format, Encoding, LanguageCode and Path, each of which Equals compares,
            // so equal parameters share a hash. Any field added here must also be compared in
            // Equals. Null members are allowed in the tuple.
            return new Tuple<string, string, string, string>(
                Format,
                Encoding,
                LanguageCode,
                Path
            ).GetHashCode();
        }
    }
}
