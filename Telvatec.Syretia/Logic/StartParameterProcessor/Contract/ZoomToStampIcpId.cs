namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// Names a stamp by the ICP id of its characteristic, in a document of an inspection plan version.
	/// </summary>
	public class ZoomToStampIcpId
	{
		public InspectionPlanVersionParameter InspectionPlanVersion { get; set; }

		/// <summary>
		/// Title of the document.
		/// </summary>
		public string DocumentName { get; set; }

		/// <summary>
		/// ICP id of the characteristic.
		/// </summary>
		public string Id { get; set; }
	}
}
