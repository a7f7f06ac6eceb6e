/*
 * Reads the command-line start parameters and carries them out on a project. PreWorkParameter has
 * to run first: it stores the full project path and puts the parsed parameter file into the
 * settings. WorkParameter then opens or creates that project and feeds the parameter to the
 * executors in a fixed order, and Save writes the active project back to the same path.
 */
namespace Telvatec.Syretia.Logic.StartParameterProcessor
{
	using System.IO;
	using Telvatec.Syretia.CrossCutting.Common;
	using Telvatec.Syretia.CrossCutting.DataModel;
	using Telvatec.Syretia.CrossCutting.Settings;
	using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
	using Newtonsoft.Json;
	using Ninject;

	/// <summary>
	/// Takes the project and the parameter file of the command line, opens or creates the project
	/// and runs the parameter executors on it.
	/// </summary>
	public class StartParameterProcessor : IStartParameterProcessor
	{
		/// <summary>
		/// Full path of the command-line project, an empty string when none was given; stays null
		/// until PreWorkParameter runs.
		/// </summary>
		private string _projectPath;

		[Inject]
		public ILogging Logger { get; set; }
		#region Module
		[Inject]
		public ISettingsManager SettingsManager { get; set; }

		[Inject]
		public IProjectLogic ProjectLogic { get; set; }

		[Inject]
		public ICharacteristicTagLogic CharacteristicTagLogic { get; set; }
		#endregion
		#region Executors
		[Inject]
		public InspectionPlanParameterExecutor InspectionPlanParameterExecutor { get; set; }

		[Inject]
		public CharacteristicTagParameterExecutor CharacteristicTagParameterExecutor { get; set; }

		[Inject]
		public FileParameterExecutor FileParameterExecutor { get; set; }

		[Inject]
		public CharacteristicParameterExecutor CharacteristicParameterExecutor { get; set; }

		[Inject]
		public ZoomToStampExecutor ZoomToStampExecutor { get; set; }
		#endregion


		#region Public
		public string ProjectFilePath => _projectPath;

		public void PreWorkParameter(string projectPath, string parameterPath)
		{
			Logger.Trace(nameof(PreWorkParameter));
			// A relative path is resolved against the working directory, so Save later writes to
			// the same absolute file.
			_projectPath = string.IsNullOrEmpty(projectPath) ? string.Empty : Path.GetFullPath(projectPath);
			// Without a parameter file the targets of the settings stay in use.
			SettingsManager.StartParameter = string.IsNullOrEmpty(parameterPath) ? null : JsonConvert.DeserializeObject<StartParameter>(File.ReadAllText(parameterPath));
			// Exceptions from reading or parsing the parameter file are not caught here and reach
			// the caller.
			Logger.Info($"Start parameters: project \"{_projectPath}\", parameter file \"{parameterPath}\"");
		}

		public StartParameter WorkParameter()
		{
			Logger.Trace(nameof(WorkParameter));
			// Without a project path, the project that is already active gets the parameters.
			if (!string.IsNullOrEmpty(_projectPath))
				OpenOrCreateProject(_projectPath);
			StartParameter parameter = SettingsManager.StartParameter;
			Project project = ProjectLogic.GetActive();
			// The parameter goes back even when no project is active, and the executors are
			// skipped.
			if (parameter == null || project == null)
				return parameter;
			// Tags come first, so that the characteristics can be given the new ones.
			CharacteristicTagParameterExecutor.Execute(parameter.CharacteristicTags, project);
			// Gives the named version, creating it if needed, or the latest one; it may be null,
			// and FileParameterExecutor receives it as it is.
			InspectionPlanVersion planVersion = InspectionPlanParameterExecutor.Execute(parameter, project);
			FileParameterExecutor.Execute(parameter.Files, planVersion);
			// The default tag is looked up by id only when one is given; otherwise null is passed
			// on.
			CharacteristicTag defaultTag = parameter.DefaultCharacteristicTag.HasValue ? CharacteristicTagLogic.Get(parameter.DefaultCharacteristicTag.Value) : null;
			CharacteristicParameterExecutor.Execute(parameter.Characteristics, defaultTag, project);
			ZoomToStampExecutor.Execute(parameter, project);
			// The second overload also gets the plan version executor.
			ZoomToStampExecutor.Execute(parameter, project, InspectionPlanParameterExecutor);
			return parameter;
		}

		public void Save()
		{
			Logger.Trace(nameof(Save));
			// Writes to the command-line path; with none given, that path is the empty string.
			ProjectLogic.Save(ProjectLogic.GetActive(), _projectPath);
		}
		#endregion


		#region Private
		private void OpenOrCreateProject(string projectPath)
		{
			// The export targets of export on save write into the folder of the project.
			SettingsManager.ProjectPath = Path.GetDirectoryName(projectPath);
			// An existing file is opened; otherwise a new project is created and titled after the
			// file name without extension, so "Pump.proj" gives "Pump".
			if (File.Exists(projectPath))
			{
				ProjectLogic.Open(projectPath);
				return;
			}
			var projectDescriptor = new ProjectDescriptor()
			{
				Title = Path.GetFileNameWithoutExtension(projectPath),
				Description = string.Empty
			};
			ProjectLogic.Create(projectDescriptor, true);
		}
		#endregion
	}
}
