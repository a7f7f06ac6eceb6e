using System;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    /// <summary>
    /// Asks the document that holds the stamp to zoom to it.
    /// </summary>
    public class ZoomToStampEvent
    {
        public ZoomToStampEvent(Guid stampId)
        {
            StampId = stampId;
        }

        public Guid StampId { get; }
    }
}
