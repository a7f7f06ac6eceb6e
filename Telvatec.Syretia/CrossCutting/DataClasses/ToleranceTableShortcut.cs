using System;

namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A tolerance table column offered as a shortcut in the stamp dialog.
    /// </summary>
    public class ToleranceTableShortcut
    {
        public Guid ToleranceTableId { get; set; }

        public string ToleranceTableColumn { get; set; }
    }
}
