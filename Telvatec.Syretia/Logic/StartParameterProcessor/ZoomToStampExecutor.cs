/*
 * Resolves a zoom-to-stamp request from the start parameters to a document version and a stamp
 * handle, and writes both back into the StartParameter. One Execute overload looks the stamp up by
 * Guid. The other uses an ICP identifier made of plan name, plan version, document name and a
 * numeric id. Both validate the request, clear the previous result, then search plan versions from
 * the highest Version down and take the first hit. When nothing matches, the result stays at
 * Guid.Empty and null.
 */
namespace Telvatec.Syretia.Logic.StartParameterProcessor
{
	using System;
	using System.Linq;
	using Telvatec.Syretia.CrossCutting.Common;
	using Telvatec.Syretia.CrossCutting.DataModel;
	using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
	using Ninject;

	public class ZoomToStampExecutor
	{
		[Inject]
		public ILogging Logger { get; set; }
		#region Module
		#region StampLogic
		[Inject]
		public IStampLogic StampLogic { get; set; }
		#endregion
		#endregion


		#region Public
		public void Execute(StartParameter parameter, Project project)
		{
			Logger.Trace(nameof(Execute));
			if (parameter?.ZoomToStampGuid == null)
				return;
			if (project == null)
				return;
			// Validation throws before the result fields are cleared, so an invalid request leaves
			// any earlier result in place.
			if (parameter.ZoomToStampGuid.Id.Equals(Guid.Empty)) throw new ArgumentException($"{nameof(parameter.ZoomToStampGuid)}.{nameof(parameter.ZoomToStampGuid.Id)} must not be empty.", nameof(parameter.ZoomToStampGuid.Id));
			parameter.ZoomToStampResultDocumentVersionId = Guid.Empty;
			parameter.ZoomToStampResultHandle = null;
			// The search's bool result is discarded; callers read success from the cleared or
			// filled result fields.
			ExecuteGuid(project, parameter);
		}
		#endregion
		#region Private
		#region Guid
		private bool ExecuteGuid(Project project, StartParameter parameter)
		{
			Logger.Trace(nameof(ExecuteGuid));
			// Null arguments or a Guid.Empty request make each search level return false rather
			// than throw.
			if (project?.InspectionPlanVersions == null) return false;
			if (parameter?.ZoomToStampGuid == null)
				return false;
			if (parameter.ZoomToStampGuid.Id.Equals(Guid.Empty))
				return false;
			// Each plan version runs both search passes before the next one is tried. So a direct
			// stamp match in a higher version wins over a compare-source match in a lower one.
			foreach (InspectionPlanVersion inspectionPlanVersion in project.InspectionPlanVersions.OrderByDescending(x => x.Version).ToList())
			{
				if (inspectionPlanVersion == null)
					continue;
				if (ExecuteGuid(inspectionPlanVersion, parameter))
					return true;
			}
			return false;
		}

		private bool ExecuteGuid(InspectionPlanVersion planVersion, StartParameter parameter)
		{
			Logger.Trace(nameof(ExecuteGuid));
			if (planVersion?.DocumentVersions == null) return false;
			if (parameter?.ZoomToStampGuid == null)
				return false;
			Guid zoomToStampGuidValue = parameter.ZoomToStampGuid.Id;
			if (zoomToStampGuidValue.Equals(Guid.Empty))
				return false;
			// order to get some kind of deterministic result
			var sortedDocumentVersions = planVersion.DocumentVersions.OrderBy(x => x.Title).ToList();
			// first try all documents for compareSourceId
			foreach (var d in sortedDocumentVersions)
			{
				if (d == null)
					continue;
				if (ExecuteCompareSourceGuid(d, parameter))
					return true;
			}
			// if not found try all documents for documentVersionId
			foreach (DocumentVersion documentVersion in sortedDocumentVersions)
			{
				if (documentVersion == null)
					continue;
				// Reached only when no stamp in any document of this plan version has the Guid as
				// its compare source.
				if (ExecuteGuid(documentVersion, parameter))
					return true;
			}
			return false;
		}

		private bool ExecuteCompareSourceGuid(DocumentVersion documentVersion, StartParameter parameter)
		{
			Logger.Trace(nameof(ExecuteCompareSourceGuid));
			if (documentVersion?.ReferencedCadStamps == null) return false;
			if (parameter?.ZoomToStampGuid == null)
				return false;
			Guid zoomToStampGuidValue = parameter.ZoomToStampGuid.Id;
			if (zoomToStampGuidValue.Equals(Guid.Empty))
				return false;
			foreach (ReferencedCadStamp referencedCadStamp in documentVersion.ReferencedCadStamps)
			{
				if (referencedCadStamp == null)
					continue;
				// Each referenced stamp is loaded through StampLogic to read its CompareSourceId;
				// stamps it cannot find are skipped.
				var stamp = StampLogic.Find(referencedCadStamp.StampId);
				if (stamp == null)
					continue;
				if (stamp.CompareSourceId.Equals(zoomToStampGuidValue))
				{
					parameter.ZoomToStampResultDocumentVersionId = documentVersion.Id;
					// The handle is the found stamp's own Id, not the requested Guid, whereas a
					// direct match stores the requested Guid itself.
					parameter.ZoomToStampResultHandle = stamp.Id;
					return true;
				}
			}
			return false;
		}

		private bool ExecuteGuid(DocumentVersion documentVersion, StartParameter parameter)
		{
			Logger.Trace(nameof(ExecuteGuid));
			if (documentVersion?.ReferencedCadStamps == null) return false;
			if (parameter?.ZoomToStampGuid == null)
				return false;
			Guid zoomToStampGuidValue = parameter.ZoomToStampGuid.Id;
			if (zoomToStampGuidValue.Equals(Guid.Empty))
				return false;
			foreach (ReferencedCadStamp referencedCadStamp in documentVersion.ReferencedCadStamps)
			{
				if (referencedCadStamp == null)
					continue;
				if (referencedCadStamp.StampId.Equals(zoomToStampGuidValue))
				{
					parameter.ZoomToStampResultDocumentVersionId = documentVersion.Id;
					parameter.ZoomToStampResultHandle = zoomToStampGuidValue;
					return true;
				}
			}
			return false;
		}
		#endregion 
		#endregion


		public void Execute(StartParameter parameter, Project project, InspectionPlanParameterExecutor inspectionPlanExecutor)
		{
			Logger.Trace(nameof(Execute));
			if (parameter?.ZoomToStampIcpId == null)
				return;
			if (project == null)
				return;
			// The executor argument is only checked for null, and a null one makes the call do
			// nothing.
			if (inspectionPlanExecutor == null)
				return;
			if (string.IsNullOrWhiteSpace(parameter.ZoomToStampIcpId.DocumentName)) throw new ArgumentException($"{nameof(parameter.ZoomToStampIcpId)}.{nameof(parameter.ZoomToStampIcpId.DocumentName)} must not be null, empty, or white space.", nameof(parameter.ZoomToStampIcpId.DocumentName));
			if (parameter.ZoomToStampIcpId.InspectionPlanVersion == null) throw new ArgumentException($"{nameof(parameter.ZoomToStampIcpId)}.{nameof(parameter.ZoomToStampIcpId.InspectionPlanVersion)} must not be null.", nameof(parameter.ZoomToStampIcpId.InspectionPlanVersion));
			if (string.IsNullOrWhiteSpace(parameter.ZoomToStampIcpId.Id)) throw new ArgumentException($"{nameof(parameter.ZoomToStampIcpId)}.{nameof(parameter.ZoomToStampIcpId.Id)} must not be null, empty, or white space.", nameof(parameter.ZoomToStampIcpId.Id));
			// As in the Guid overload, the result is cleared only after all three checks pass.
			parameter.ZoomToStampResultDocumentVersionId = Guid.Empty;
			parameter.ZoomToStampResultHandle = null;
			ExecuteIcpId(project, parameter);
		}

		#region Private
		#region IcpId
		private bool ExecuteIcpId(Project project, StartParameter parameter)
		{
			Logger.Trace(nameof(ExecuteIcpId));
			if (project?.InspectionPlanVersions == null) return false;
			if (parameter?.ZoomToStampIcpId == null)
				return false;
			foreach (InspectionPlanVersion inspectionPlanVersion in project.InspectionPlanVersions.OrderByDescending(x => x.Version).ToList())
			{
				if (inspectionPlanVersion == null)
					continue;
				string inspectionPlanTitle = parameter.ZoomToStampIcpId.InspectionPlanVersion.Name;
				// A plan version qualifies only when its Title and Version equal the request's
				// Name and Version, ignoring case.
				if (!inspectionPlanVersion.Title.Equals(inspectionPlanTitle, System.StringComparison.OrdinalIgnoreCase))
					continue;
				string inspectionPlanVersion2 = parameter.ZoomToStampIcpId.InspectionPlanVersion.Version;
				if (!inspectionPlanVersion.Version.Equals(inspectionPlanVersion2, System.StringComparison.OrdinalIgnoreCase))
					continue;
				if (ExecuteIcpId(inspectionPlanVersion, parameter))
					return true;
			}
			return false;
		}

		private bool ExecuteIcpId(InspectionPlanVersion planVersion, StartParameter parameter)
		{
			Logger.Trace(nameof(ExecuteIcpId));
			if (planVersion.DocumentVersions == null) return false;
			if (parameter?.ZoomToStampIcpId == null)
				return false;
			// order to get some kind of deterministic result wenn there are multiple documents with same name
			foreach (var documentVersion in planVersion.DocumentVersions.OrderBy(x => x.Title).ToList())
			{
				if (documentVersion == null)
					continue;
				string documentName = parameter.ZoomToStampIcpId.DocumentName;
				// Several documents may share the requested title; they are tried in title order,
				// and the first one holding the ICP id wins.
				if (!documentVersion.Title.Equals(documentName, System.StringComparison.OrdinalIgnoreCase))
					continue;
				if (ExecuteIcpId(documentVersion, parameter))
					return true;
			}
			return false;
		}

		private bool ExecuteIcpId(DocumentVersion documentVersion, StartParameter parameter)
		{
			Logger.Trace(nameof(ExecuteIcpId));
			if (documentVersion.ReferencedCadStamps == null) return false;
			if (parameter?.ZoomToStampIcpId == null)
				return false;
			int.TryParse(parameter.ZoomToStampIcpId.Id, out int zoomToStampIcpId);
			// A negative id matches nothing and ends the search in this document.
			if (zoomToStampIcpId < 0)
				return false;
			foreach (var referencedCadStamp in documentVersion.ReferencedCadStamps)
			{
				if (referencedCadStamp == null)
					continue;
				// A reference without a loaded Stamp or Characteristic gives a null IcpId, which
				// never equals an int, so it is skipped.
				int? icpId = referencedCadStamp.Stamp?.Characteristic?.IcpId;
				if (icpId != zoomToStampIcpId)
					continue;
				parameter.ZoomToStampResultDocumentVersionId = documentVersion.Id;
				// The handle is the referenced stamp's Id, as in the direct Guid match.
				parameter.ZoomToStampResultHandle = referencedCadStamp.StampId;
				return true;
			}
			return false;
		}
		#endregion
		#endregion
	}
}
