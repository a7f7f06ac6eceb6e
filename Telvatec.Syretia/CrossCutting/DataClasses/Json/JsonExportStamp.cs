using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses.Json
{
    /// <summary>
    /// An exported stamp. Positions, targets and the radius are pixel values of the stamp image, formatted "0000".
    /// </summary>
    public class JsonExportStamp
    {
        public Guid Id { get; set; }
        public Guid CompareSourceId { get; set; }
        public string Text { get; set; }
        public JsonExportFile File { get; set; }
        public string StampGraphicFile { get; set; }
        public string DrawingQuadrant { get; set; }
        public string PositionX { get; set; }
        public string PositionY { get; set; }
        public string TargetX { get; set; }
        public string TargetY { get; set; }
        public string Radius { get; set; }
    }
}
