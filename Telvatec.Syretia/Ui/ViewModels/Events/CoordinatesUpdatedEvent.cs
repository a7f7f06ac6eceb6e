/*
 * Marker event with no data and an empty constructor, so subscribers react only to the fact that
 * it was published.
 */
using Telvatec.Syretia.Ui.Interactivity;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Logic.Exporter.Contract;
using System.Windows;

namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    public class CoordinatesUpdatedEvent
    {
        public CoordinatesUpdatedEvent()
        {

        }
    }  
}
