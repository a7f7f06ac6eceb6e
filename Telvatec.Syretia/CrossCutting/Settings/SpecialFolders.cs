using System;
using System.IO;

namespace Telvatec.Syretia.CrossCutting.Settings
{
	/// <summary>
	/// The folders of the program: machine-wide and per-user configuration, and the temporary
	/// folders. TempPath belongs to the running process and is deleted when it exits; TempRoot and
	/// ProjectPath outlive it, so the project backups stay there for recovery.
	/// </summary>
	public static class SpecialFolders
	{
		public static string CompanyAndProductFolder { get; } = Path.Combine("TELVATEC GmbH", "infra-Convert");

		public static string ProgramDataFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyAndProductFolder);

		public static string ApplicationDataFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyAndProductFolder);

		public static string TempRoot { get; } = Path.Combine(Path.GetTempPath(), CompanyAndProductFolder);

		public static string TempPath { get; } = Path.Combine(TempRoot, Guid.NewGuid().ToString("N"));

		public static string ProjectPath { get; } = Path.Combine(TempRoot, "Projects");

		/// <summary>
		/// Creates a new, empty folder under ProjectPath for the working copy of one project and
		/// returns its path.
		/// </summary>
		public static string CreateTempProjectFolder()
		{
			return Directory.CreateDirectory(Path.Combine(ProjectPath, Guid.NewGuid().ToString("N"))).FullName;
		}
	}
}
