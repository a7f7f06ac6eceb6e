using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Point3D = Telvatec.Syretia.CrossCutting.DataClasses.Point3D;

namespace Telvatec.Syretia.Logic.DataAnalyzer
{
    /// <summary>
    /// Creates characteristics from drawing texts.
    /// </summary>
    public interface IDataAnalyzer
    {
        /// <summary>
        /// Parses the text into a characteristic without id, number, stamp or database save.
        /// Returns null when the text gives no characteristic.
        /// </summary>
        Characteristic GenCharacteristic(string inputText, CharacteristicClass stampAsClass);

        /// <summary>
        /// Creates one numbered characteristic from the text with its stamp at the point, saves it
        /// and publishes CharacteristicsAddedEvent.
        /// </summary>
        Characteristic Analyze(string inputText, Point3D point, DocumentVersion documentVersion, CharacteristicClass stampAsClass);

        /// <summary>
        /// Creates characteristics from the selected CAD texts, numbers them and publishes
        /// CharacteristicsAddedEvent.
        /// </summary>
        ICollection<Characteristic> Analyze(ICollection<CadElementInfo> cadElementInfos, DocumentVersion documentVersion, CharacteristicClass stampAsClass, bool areaSelection);

        /// <summary>
        /// Creates characteristics from the selected CAD texts without publishing them.
        /// </summary>
        ICollection<Characteristic> AnalyzeWithoutRenumber(ICollection<CadElementInfo> cadElementInfos, DocumentVersion documentVersion, CharacteristicClass stampAsClass, bool areaSelection);

        /// <summary>
        /// Adds the CAD characteristic of the elements and a stamp (at clickPos when given) to the
        /// characteristic.
        /// </summary>
        void AddCharacteristicProperties(DatabaseContext context, ICadCommands cadCommands, DocumentVersion documentVersion, Characteristic characteristic, string[] elementHandles, string[] viewportHandles, Point3D clickPos, string stampText);
    }
}
