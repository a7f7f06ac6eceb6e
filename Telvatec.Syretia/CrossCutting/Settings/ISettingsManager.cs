using System;
using System.Collections.Generic;
using System.Windows;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.Settings
{
	/// <summary>
	/// The settings of the program (Settings.json), the paths of the master data files and the
	/// values shared by the open session.
	/// </summary>
	public interface ISettingsManager
	{
		SettingsFile Settings { get; }

		ObservableValue<SpecialCategory> SelectedSpecialCategory { get; }

		ObservableValue<CharacteristicTag> SelectedCharacteristicTag { get; }

		ObservableValue<string> LastStampPath { get; }

		ObservableValue<string> LastStampExtension { get; }

		string TempProjectPath { get; set; }
		string CharacteristicClassesPath { get; set; }
		string SpecialCategoriesPath { get; set; }
		string CharacteristicTagsPath { get; set; }
		string StampTemplatesPath { get; set; }
		bool Mode3DEnabled { get; set; }
		string ProjectPath { get; set; }
		StartParameter StartParameter { get; set; }
		Point NewCharDlgPosition { get; set; }

		/// <summary>
		/// True when the current user is an administrator; the settings are then saved machine-wide.
		/// </summary>
		bool UserHasAdministrativeRights { get; }

		string GetTempDocumentVersionDirectory(Guid documentVersionId);

		/// <summary>
		/// The machine-wide configuration folder.
		/// </summary>
		string GetConfigDir();

		/// <summary>
		/// The configuration folder of the current user.
		/// </summary>
		string GetUserConfigDir();

		void WriteSpecialCategories(ICollection<SpecialCategory> specialCategories);

		void WriteCharacteristicTags(ICollection<CharacteristicTag> characteristicTags);

		void WriteStampTemplates(ICollection<StampTemplate> stampTemplates);

		void ResetSettings(bool resetAll);

		string GetStampExportFilename(Stamp stamp, InspectionPlanVersion planVersion);

		void Save();

		T DeserializeFromJson<T>(string filePath, params JsonConverter[] converter);

		T DeserializeFromJson<T>(string filePath, IEnumerable<JsonConverter> converter);
	}
}
