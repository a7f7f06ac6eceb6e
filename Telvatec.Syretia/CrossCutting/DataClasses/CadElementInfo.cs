using System;
using System.Collections.Generic;
using Telvatec.Syretia.Logic.CadCommands.Contract;

namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A drawing text found by the CAD text analysis, with the objects it was read from.
    /// </summary>
    public class CadElementInfo
    {
        public string Text { get; set; }

        public TextFragment[] TextFragments { get; set; }

        public CadSelectedItem[] ReferencedObjects { get; set; }

        public string[] ViewPortIds { get; set; }

        /// <summary>
        /// The stamp is to be placed by the destination bounds rather than by the text.
        /// </summary>
        public bool ForceArrPointbasedStampPlacement { get; set; }

        public List<Point3D> DestinationBounds { get; set; }

        /// <summary>
        /// Characteristics already referencing these objects.
        /// </summary>
        public Guid[] ReferencedCharacteristics { get; set; }
    }
}
