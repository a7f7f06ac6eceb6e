using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Text and image box placed on a document version. Annotation templates of the settings use
    /// the same class.
    /// </summary>
    [Table("DocumentAnnotations")]
    public class DocumentAnnotation
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// Name of the annotation
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Handle in CAD document
        /// </summary>
        public string Handle { get; set; }

        /// <summary>
        /// Insertion point
        /// </summary>
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// Normal of the annotation plane
        /// </summary>
        public double Nx { get; set; }

        public double Ny { get; set; }

        public double Nz { get; set; }

        /// <summary>
        /// Rotation angle
        /// </summary>
        public double Angle { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Whether width and height keep their ratio
        /// </summary>
        public bool Uniform { get; set; }

        /// <summary>
        /// Whether the box is sized to its text
        /// </summary>
        public bool FitToText { get; set; }

        public double Padding { get; set; }

        public ShapeEnum BorderShape { get; set; }

        public double BorderThickness { get; set; }

        public double CornerRadius { get; set; }

        /// <summary>
        /// Border colour; null draws no border
        /// </summary>
        public string BorderColor { get; set; }

        /// <summary>
        /// Background colour; null draws no background
        /// </summary>
        public string BackgroundColor { get; set; }

        public string Text { get; set; }

        public string TextColor { get; set; }

        public string Font { get; set; }

        public double FontSize { get; set; }

        public double LineSpacingFactor { get; set; }

        public HorizontalTextAlignment HorizontalAlignment { get; set; }

        public VerticalTextAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Path of the image file the annotation was made from
        /// </summary>
        public string OriginalImagePath { get; set; }

        /// <summary>
        /// File name of the image copy in the temp folder of the document version: the annotation
        /// id with the extension of the original image. Null without image.
        /// </summary>
        [NotMapped]
        public string EffectiveImageFileName => string.IsNullOrEmpty(OriginalImagePath) ? null : Id + Path.GetExtension(OriginalImagePath);

        /// <summary>
        /// ID of document version
        /// </summary>
        public Guid DocumentVersionId { get; set; }

        /// <summary>
        /// Document version
        /// </summary>
        [JsonIgnore]
        public DocumentVersion DocumentVersion { get; set; }

        /// <summary>
        /// Copy of all values. The document version is shared.
        /// </summary>
        public DocumentAnnotation Clone() => MemberwiseClone() as DocumentAnnotation;
    }
}
