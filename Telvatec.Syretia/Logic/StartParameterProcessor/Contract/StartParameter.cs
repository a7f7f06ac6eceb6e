using System;
using System.Collections.Generic;
using Telvatec.Syretia.Logic.Exporter.Contract;

namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// What a start of the program is to do: the files, tags and characteristics to work on, the
	/// stamp to zoom to and the export targets. Read from the JSON file named on the command line.
	/// </summary>
	public class StartParameter
	{
		/// <summary>
		/// Inspection plan version to work on; created if the project lacks it.
		/// </summary>
		public InspectionPlanVersionParameter InspectionPlanVersion { get; set; }

		/// <summary>
		/// Files to add to or delete from the inspection plan version.
		/// </summary>
		public ICollection<FileParameter> Files { get; set; }

		/// <summary>
		/// Characteristic tags to add, update or remove.
		/// </summary>
		public ICollection<CharacteristicTagParameter> CharacteristicTags { get; set; }

		/// <summary>
		/// Characteristics to update.
		/// </summary>
		public ICollection<CharacteristicParameter> Characteristics { get; set; }

		/// <summary>
		/// Id of the tag every characteristic gets that no characteristic parameter gives tags to.
		/// </summary>
		public Guid? DefaultCharacteristicTag { get; set; }

		/// <summary>
		/// Export targets.
		/// </summary>
		public ICollection<TargetParameter> Targets { get; set; }

		/// <summary>
		/// Stamp to zoom to, by its id or the id of its compare source.
		/// </summary>
		public ZoomToStampGuid ZoomToStampGuid { get; set; }

		/// <summary>
		/// Stamp to zoom to, by the ICP id of its characteristic.
		/// </summary>
		public ZoomToStampIcpId ZoomToStampIcpId { get; set; }

		/// <summary>
		/// Document version of the stamp found to zoom to.
		/// </summary>
		public Guid ZoomToStampResultDocumentVersionId { get; set; }

		/// <summary>
		/// Id of the stamp found to zoom to, null if none.
		/// </summary>
		public Guid? ZoomToStampResultHandle { get; set; }
	}
}
