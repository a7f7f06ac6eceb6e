/*
 * Settings record of a stamp template in the export model: colour as text, shape and default
 * position as integers, sizes and distances as doubles.
 */
using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.ExportModel
{
    /// <summary>
    /// A stamp template, localized.
    /// </summary>
    public class StampTemplateModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ColorString { get; set; }
        public int DefaultPosition { get; set; }
        public double DistanceToText { get; set; }
        public double ConnectionLineThickness { get; set; }
        public bool FillStamp { get; set; }
        /// <summary>
        /// Shape is kept as a plain int; no enum is applied here.
        /// </summary>
        public int Form { get; set; }
        public double MinDistanceForConnectionLine { get; set; }
        public double Radius { get; set; }
    }
}
