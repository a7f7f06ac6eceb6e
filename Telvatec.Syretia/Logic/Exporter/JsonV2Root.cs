/*
 * Defines the top-level object of the JSONV2 export, which JsonExporter.CreateRootObjectV2 fills
 * and Newtonsoft.Json serializes. It holds the export format version, the application's file
 * version string and the mapped project.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.CadCommands.Contract;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Ninject;
using Newtonsoft.Json;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Serialization;

namespace Telvatec.Syretia.Logic.Exporter
{
    /// <summary>
    /// A value type, so a version that is never set serializes as Major 0 and Minor 0 rather than
    /// null.
    /// </summary>
    public struct FormatVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
    }

    public class JsonV2Root
    {
        public FormatVersion ExportFormatVersion { get; set; }
        public string InfraConvertVersion { get; set; }
        public ProjectModel Project { get; set; }
    }
}
