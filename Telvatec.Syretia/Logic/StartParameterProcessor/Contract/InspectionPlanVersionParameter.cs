using Newtonsoft.Json;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// Names an inspection plan version by its title and version.
	/// </summary>
	public class InspectionPlanVersionParameter
	{
		/// <summary>
		/// Title of the inspection plan version.
		/// </summary>
		public string Name { get; set; }

		public string Version { get; set; }

		/// <summary>
		/// The inspection plan version of the project that was found or created for it.
		/// </summary>
		[JsonIgnore]
		public InspectionPlanVersion InspectionPlanVersionEntity { get; set; }
	}
}
