namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// Reads the start parameters of the command line and carries them out.
	/// </summary>
	public interface IStartParameterProcessor
	{
		/// <summary>
		/// Takes the project and parameter file of the command line ("" if not given) and hands the
		/// file's start parameter to the settings.
		/// </summary>
		void PreWorkParameter(string projectPath, string parameterPath);

		/// <summary>
		/// Opens or creates the project named on the command line and runs the parameter executors on it.
		/// </summary>
		/// <returns>The start parameter, null if none was given.</returns>
		StartParameter WorkParameter();

		/// <summary>
		/// The project file named on the command line, empty if none was given.
		/// </summary>
		string ProjectFilePath { get; }

		/// <summary>
		/// Saves the active project to the file named on the command line.
		/// </summary>
		void Save();
	}
}
