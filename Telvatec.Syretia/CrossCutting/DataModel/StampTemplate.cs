using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.Common;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Drawing settings for stamps. The obsolete Prefix and Suffix are still required columns,
    /// defaulting to empty.
    /// </summary>
    [Table("StampTemplates")]
    public class StampTemplate : ILocalizable<LocalizedStampTemplate>
    {
        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// List of stamps for this template
        /// </summary>
        [JsonIgnore]
        public ICollection<Stamp> Stamps { get; set; }

        /// <summary>
        /// Radius of stamp
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// Shape of stamp
        /// </summary>
        public int Form { get; set; }

        /// <summary>
        /// Default position for characteristics on documents
        /// </summary>
        public int DefaultPosition { get; set; }

        /// <summary>
        /// Minimum distance to draw a connection line on documents
        /// </summary>
        public double MinDistanceForConnectionLine { get; set; }

        /// <summary>
        /// Distance between stamp and characteristc text within templates
        /// </summary>
        public double DistanceToText { get; set; }

        /// <summary>
        /// Width of connection line
        /// </summary>
        [NotMapped]
        public double ConnectionLineThickness
        {
            // Alpha packs two values. The low 8 bits hold alpha, and the bits above hold the line
            // thickness in thousandths. Thickness 0.5 and alpha 255 give (500 << 8) | 255 =
            // 128255. Reading it back gives 128255 >> 8 = 500, which is 0.5.
            get => (Alpha >> 8) / 1000.0D;
            // The setter truncates to whole thousandths, so 0.0015 is stored as 0.001. The low
            // alpha byte is preserved.
            set => Alpha = ((int)(value * 1000.0D) << 8) | (Alpha & 0xFF);
        }

        /// <summary>
        /// Alpha is never serialized.
        /// </summary>
        public bool ShouldSerializeAlpha() => false;

        /// <summary>
        /// Gets or sets the alpha.
        /// </summary>
        /// <value>
        /// The alpha.
        /// </value>
        public int Alpha { get; set; } = 255;

        /// <summary>
        /// Obsolete. Use Characteristic.Prefix instead.
        /// </summary>
        [Required]
        [Obsolete]
        public string Prefix { get; set; } = string.Empty;

        /// <summary>
        /// Obsolete. Use Characteristic.Postfix instead.
        /// </summary>
        [Required]
        [Obsolete]
        public string Suffix { get; set; } = string.Empty;

        /// <summary>
        /// Should stamps be drawn solid?
        /// </summary>
        public bool FillStamp { get; set; }

        /// <summary>
        /// Gets or sets the color string.
        /// </summary>
        [Required]
        [JsonIgnore]
        public string ColorString { get; set; } = Colors.Black.ToString();

        /// <summary>
        /// List of special categories for this stamp template
        /// </summary>
        [JsonIgnore]
        public ICollection<SpecialCategory> SpecialCategories { get; set; }

        /// <summary>
        /// List of CAD stamp templates to display a stamp in multiple documents
        /// </summary>
        [JsonIgnore]
        public ICollection<ReferencedCadStampTemplate> ReferencedCadStampTemplates { get; set; }

        /// <summary>
        /// Color of stamp 
        /// </summary>
        [NotMapped]
        public Color Color
        {
            get
            {
                // A null ColorString yields opaque black. Other values must be parseable by
                // ColorConverter, or the getter throws.
                Color color = new Color { A = 255, B = 0, G = 0, R = 0 };
                if (ColorString != null)
                {
                    color = (Color)ColorConverter.ConvertFromString(ColorString);
                }

                return color;
            }

            set => ColorString = value.ToString();
        }

        public ICollection<LocalizedStampTemplate> LocalizedProperties { get; set; }
        
        [JsonIgnore]
        public Guid ProjectId { get; set; }

        [JsonIgnore]
        public Project Project { get; set; }
        public bool Equals(StampTemplate other)
        {
            if (other == null)
                return false;

            if (Id != other.Id) return false;
            if (!Equals(Radius, other.Radius)) return false;
            if (Form != other.Form) return false;
            if (DefaultPosition != other.DefaultPosition) return false;
            if (!Equals(MinDistanceForConnectionLine, other.MinDistanceForConnectionLine)) return false;
            if (!Equals(DistanceToText, other.DistanceToText)) return false;
            // Only the thickness bits of Alpha take part here. The low alpha byte is not compared.
            if (!Equals(ConnectionLineThickness, other.ConnectionLineThickness)) return false;
            if (FillStamp != other.FillStamp) return false;
            if (ColorString != other.ColorString) return false;
            if (ProjectId != other.ProjectId) return false;

            return LocalizedProperties.EqualsLocalizable(other.LocalizedProperties);
        }

        /// <summary>
        /// LocalizedProperties must not be null. Color is applied after ColorString and rewrites it
        /// in the colour's own string format. Stamps and the other lists stay shared.
        /// </summary>
        public StampTemplate ShallowCopy() =>
            new StampTemplate
            {
                Id = Id,
                Stamps = Stamps,
                Radius = Radius,
                Form = Form,
                DefaultPosition = DefaultPosition,
                MinDistanceForConnectionLine = MinDistanceForConnectionLine,
                DistanceToText = DistanceToText,
                ConnectionLineThickness = ConnectionLineThickness,
                FillStamp = FillStamp,
                ColorString = ColorString,
                SpecialCategories = SpecialCategories,
                ReferencedCadStampTemplates = ReferencedCadStampTemplates,
                Color = Color,
                LocalizedProperties = new List<LocalizedStampTemplate>(LocalizedProperties.Select(localizedStampTemplate => localizedStampTemplate.ShallowCopy())),
                ProjectId = ProjectId,
                Project = Project
            };
    }
}
