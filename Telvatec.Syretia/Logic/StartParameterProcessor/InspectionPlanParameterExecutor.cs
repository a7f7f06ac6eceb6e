namespace Telvatec.Syretia.Logic.StartParameterProcessor
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Telvatec.Syretia.CrossCutting.Common;
	using Telvatec.Syretia.CrossCutting.DataModel;
	using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
	using Ninject;

	public class InspectionPlanParameterExecutor
	{
		[Inject]
		public ILogging Logger { get; set; }
		#region Module
		#region InspectionPlanVersionLogic
		[Inject]
		public IInspectionPlanVersionLogic InspectionPlanVersionLogic { get; set; }
		#endregion
		#endregion


		#region Methods
		/// <summary>
		/// Finds the inspection plan version the parameter names in the project, adds it if the
		/// project lacks it, and sets it on the parameter. Without a name the latest version is used.
		/// </summary>
		/// <returns>The inspection plan version to work on, null if there is none.</returns>
		public InspectionPlanVersion Execute(StartParameter parameter, Project project)
		{
			Logger.Trace(nameof(Execute));
			if (project?.InspectionPlanVersions == null)
				return null;
			InspectionPlanVersionParameter planVersionParameter = parameter?.InspectionPlanVersion;
			if (planVersionParameter == null)
				return project.InspectionPlanVersions.OrderBy(x => x, Logic.InspectionPlanVersionLogic.Comparer).LastOrDefault();
			InspectionPlanVersion planVersion = project.InspectionPlanVersions.FirstOrDefault(x => string.Equals(x.Title, planVersionParameter.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Version, planVersionParameter.Version, StringComparison.OrdinalIgnoreCase));
			if (planVersion == null)
			{
				planVersion = new InspectionPlanVersion()
				{
					Title = planVersionParameter.Name,
					Version = planVersionParameter.Version,
					Description = string.Empty,
					DocumentVersions = new List<DocumentVersion>()
				};
				InspectionPlanVersionLogic.Add(planVersion, project);
			}
			planVersionParameter.InspectionPlanVersionEntity = planVersion;
			return planVersion;
		}
		#endregion
	}
}
