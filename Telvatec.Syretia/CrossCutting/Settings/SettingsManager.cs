/*
 * Holds the application's settings and the locations of its JSON data files. It loads them at
 * construction and saves them when the process exits. Settings start from built-in defaults and
 * are overlaid by the shared settings file; for users without administrator rights, a per-user
 * file is layered on top after change marks are cleared. SaveSettings writes either the full set
 * to the shared folder or only the changed values to the user folder. Data files for
 * characteristic classes, special categories, characteristic tags and stamp templates are read
 * from the user folder when a copy exists there, otherwise from the shared folder. A non-empty
 * config directory override points both folders at one place and skips the VirtualStore migration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.Settings;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Point = System.Windows.Point;

namespace Telvatec.Syretia.CrossCutting.Settings
{
	public class SettingsManager : ISettingsManager
	{
		/// <summary>
		/// Names are relative and are combined with GetConfigDir or GetUserConfigDir. The four data
		/// files sit in a JsonData subfolder, which is why migration creates the parent directory
		/// before moving a file.
		/// </summary>
		private const string SettingsFilename = "Settings.json";
		private static readonly string CharacteristicClassesFilename = Path.Combine("JsonData", "CharacteristicClasses.json");
		private static readonly string SpecialCategoriesFilename = Path.Combine("JsonData", "SpecialCategories.json");
		private static readonly string CharacteristicTagsFilename = Path.Combine("JsonData", "CharacteristicTags.json");
		private static readonly string StampTemplatesFilename = Path.Combine("JsonData", "StampTemplates.json");
		private readonly ILogging _logger;
		/// <summary>
		/// Null or empty means the normal shared and per-user folders. Any other value makes
		/// GetConfigDir and GetUserConfigDir both return it, so the user and shared copy of every
		/// file are the same file.
		/// </summary>
		private readonly string _configDirOverride;
		public ObservableValue<CharacteristicTag> SelectedCharacteristicTag { get; } = new ObservableValue<CharacteristicTag>(null);

		public ObservableValue<SpecialCategory> SelectedSpecialCategory { get; } = new ObservableValue<SpecialCategory>(null);

		public ObservableValue<ToolEnum> SelectedTool { get; } = new ObservableValue<ToolEnum>(ToolEnum.ConversionTool);

		public ObservableValue<bool> CompareViewsAreSynced { get; } = new ObservableValue<bool>(true);

		public ObservableValue<bool> CompareActualViews { get; } = new ObservableValue<bool>(false);

		public ObservableValue<string> LastStampPath { get; } = new ObservableValue<string>("");

		public ObservableValue<string> LastStampExtension { get; } = new ObservableValue<string>("");

		/// <summary>
		/// DefaultSettings builds a new instance on each read, so this starts as a private copy of
		/// the defaults that Load then overlays.
		/// </summary>
		public SettingsFile Settings { get; } = DefaultSettings;

		/// <summary>
		/// The order matters: migration and the duplicate cleanup run before Load and before the
		/// data-file paths are resolved. That way a settings file moved out of VirtualStore is read
		/// at once, and a user copy deleted as identical falls back to the shared file.
		/// </summary>
		public SettingsManager(ILogging logger, string configDirOverride = null)
		{
			_logger = logger;
			_configDirOverride = configDirOverride;

			if (!UseConfigDirOverwrite)
			{
				try
				{
					// Failure is only logged, and construction goes on.
					Directory.CreateDirectory(GetUserConfigDir());
				}
				catch (Exception e)
				{
					_logger.Error(e, "Failed to create directory");
				}

				// The result is ignored for the settings file, since a moved file is simply picked
				// up by Load below.
				MigrateVirtualStoreElement(SettingsFilename);

				if (MigrateVirtualStoreElement(CharacteristicTagsFilename))
				{
					// Runs only when the file was actually moved, dropping a user copy that
					// matches the shared file item for item.
					DeleteUserFileIfEqualToSystemFile<CharacteristicTag>(CharacteristicTagsFilename);
				}

				if (MigrateVirtualStoreElement(SpecialCategoriesFilename))
				{
					DeleteUserFileIfEqualToSystemFile<SpecialCategory>(SpecialCategoriesFilename);
				}
			}

			Load();

			Directory.CreateDirectory(SpecialFolders.TempPath);

			// The handler is added once per constructed instance and never removed, so each
			// instance saves on exit.
			AppDomain.CurrentDomain.ProcessExit += CurrentDomainOnProcessExit;

			CharacteristicClassesPath = GetUserOrSystemPath(CharacteristicClassesFilename);
			SpecialCategoriesPath = GetUserOrSystemPath(SpecialCategoriesFilename);
			CharacteristicTagsPath = GetUserOrSystemPath(CharacteristicTagsFilename);
			StampTemplatesPath = GetUserOrSystemPath(StampTemplatesFilename);
		}

		/// <summary>
		/// SaveSettings logs its own errors, so saving cannot stop the recursive delete, which
		/// removes the temp folder created in the constructor with all its contents.
		/// </summary>
		private void CurrentDomainOnProcessExit(object p, EventArgs e)
		{
			Save();
			Directory.Delete(SpecialFolders.TempPath, true);
		}

		public string TempProjectPath { get; set; }
		public string CharacteristicClassesPath { get; set; }
		public string SpecialCategoriesPath { get; set; }
		public string CharacteristicTagsPath { get; set; }
		public string StampTemplatesPath { get; set; }
		public bool Mode3DEnabled { get; set; }
		public string ProjectPath { get; set; }
		public StartParameter StartParameter { get; set; }
		public Point NewCharDlgPosition { get; set; }

		/// <summary>
		/// Requires TempProjectPath to be set, since Path.Combine throws on null. The folder name
		/// is the id in its short string form, and nothing here creates the folder.
		/// </summary>
		public string GetTempDocumentVersionDirectory(Guid documentVersionId)
		{
			return Path.Combine(TempProjectPath, documentVersionId.AsShortString());
		}

		public void WriteSpecialCategories(ICollection<SpecialCategory> specialCategories)
		{
			// A tag or category file found in the user folder is moved back to the shared config
			// dir on write. The shared file is written first, then the path is switched, and only then
			// is the user copy deleted. If the write throws, the user copy and path stay. Later,
			// GetUserOrSystemPath resolves to the shared file again because the user copy is gone.
			if (!UseConfigDirOverwrite && string.Equals(SpecialCategoriesPath, Path.Combine(GetUserConfigDir(), SpecialCategoriesFilename), StringComparison.OrdinalIgnoreCase))
			{
				File.WriteAllText(Path.Combine(GetConfigDir(), SpecialCategoriesFilename), JsonConvert.SerializeObject(specialCategories, Formatting.Indented));
				SpecialCategoriesPath = Path.Combine(GetConfigDir(), SpecialCategoriesFilename);
				File.Delete(Path.Combine(GetUserConfigDir(), SpecialCategoriesFilename));
			}
			else
			{
				File.WriteAllText(SpecialCategoriesPath, JsonConvert.SerializeObject(specialCategories, Formatting.Indented));
			}
		}

		/// <summary>
		/// Same flow as WriteSpecialCategories: a user copy is promoted to the shared folder and
		/// removed; otherwise the current path is overwritten.
		/// </summary>
		public void WriteCharacteristicTags(ICollection<CharacteristicTag> characteristicTags)
		{
			if (!UseConfigDirOverwrite && string.Equals(CharacteristicTagsPath, Path.Combine(GetUserConfigDir(), CharacteristicTagsFilename), StringComparison.OrdinalIgnoreCase))
			{
				File.WriteAllText(Path.Combine(GetConfigDir(), CharacteristicTagsFilename), JsonConvert.SerializeObject(characteristicTags, Formatting.Indented));
				CharacteristicTagsPath = Path.Combine(GetConfigDir(), CharacteristicTagsFilename);
				File.Delete(Path.Combine(GetUserConfigDir(), CharacteristicTagsFilename));
			}
			else
			{
				File.WriteAllText(CharacteristicTagsPath, JsonConvert.SerializeObject(characteristicTags, Formatting.Indented));
			}
		}

		/// <summary>
		/// Unlike the tag and category writers, stamp templates are serialized with
		/// ColorJsonConverter; the promote-and-delete flow is the same.
		/// </summary>
		public void WriteStampTemplates(ICollection<StampTemplate> stampTemplates)
		{
			var serializerSettings = new JsonSerializerSettings
			{
				Formatting = Formatting.Indented,
				Converters = new JsonConverter[] { new ColorJsonConverter() }
			};
			if (!UseConfigDirOverwrite && string.Equals(StampTemplatesPath, Path.Combine(GetUserConfigDir(), StampTemplatesFilename), StringComparison.OrdinalIgnoreCase))
			{
				File.WriteAllText(Path.Combine(GetConfigDir(), StampTemplatesFilename), JsonConvert.SerializeObject(stampTemplates, serializerSettings));
				StampTemplatesPath = Path.Combine(GetConfigDir(), StampTemplatesFilename);
				File.Delete(Path.Combine(GetUserConfigDir(), StampTemplatesFilename));
			}
			else
			{
				File.WriteAllText(StampTemplatesPath, JsonConvert.SerializeObject(stampTemplates, serializerSettings));
			}
		}

		/// <summary>
		/// With resetAll, the in-memory settings take the defaults and their change marks are
		/// cleared, and nothing is written until the next save. Otherwise only the per-user
		/// settings files of each profile found in the registry are deleted, and the in-memory
		/// settings stay as they are.
		/// </summary>
		public void ResetSettings(bool resetAll)
		{
			_logger.Info("ResetSettings" + (resetAll ? "All" : "User"));
			if (resetAll)
			{
				Settings.Add(DefaultSettings);
				Settings.ResetChanged();
			}
			else
			{
				foreach (var appdata in AppDataFoldersOfAllUsers())
				{
					var settingsFile = Path.Combine(appdata, SpecialFolders.CompanyAndProductFolder, SettingsFilename);
					// Missing files are skipped; a delete error propagates to the caller.
					if (File.Exists(settingsFile))
					{
						File.Delete(settingsFile);
					}
				}
			}
		}

		/// <summary>
		/// Placeholders are replaced in this order, each missing value becoming empty text. For
		/// example, pattern "{IPT}-{IPV}" with title "Plan" and version "2" gives "Plan-2", and
		/// with a null plan gives "-".
		/// </summary>
		public string GetStampExportFilename(Stamp stamp, InspectionPlanVersion planVersion)
		{
			var sb = new StringBuilder(Settings.StampExportFilenamePattern.Value);
			sb.Replace("{IPT}", planVersion?.Title ?? "");
			sb.Replace("{IPV}", planVersion?.Version ?? "");
			sb.Replace("{STAMPTXT}", stamp?.Text ?? "");
			sb.Replace("{GUID}", stamp?.Id.ToString() ?? "");

			// Applied last, so it covers the whole result including the substituted titles and
			// stamp text.
			sb = sb.ReplaceInvalidFilenameChars('_');

			return sb.ToString();
		}

		/// <summary>
		/// Lazy: registry keys are read only as the caller enumerates. Registry.GetValue returns
		/// null when a subkey has no such key, and those entries and blank values are skipped, so
		/// only HKEY_USERS profiles with an AppData shell folder entry are yielded.
		/// </summary>
		private static IEnumerable<string> AppDataFoldersOfAllUsers()
		{
			var subkeys = Registry.Users.GetSubKeyNames();

			foreach (var subkey in subkeys)
			{
				var appdata = Registry.GetValue(@"HKEY_USERS\$SID$\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders"
					.Replace("$SID$", subkey), "AppData", null) as string;
				if (!string.IsNullOrWhiteSpace(appdata))
				{
					yield return appdata;
				}
			}
		}

		/// <summary>
		/// Each get builds a fresh object, so a caller can change it without affecting any other
		/// copy.
		/// </summary>
		public static SettingsFile DefaultSettings
		{
			get
			{
				var settings = new SettingsFile
				{
					Culture = MakeOValue(Common.Localization.DefaultCulture),
					ToleranceTablePath = MakeOValue(Path.Combine(SpecialFolders.ProgramDataFolder, "ToleranceTables")),
					CharacteristicChamferVariable = MakeOValue(true),
					CharacteristicChamferEdges = MakeOValue(false),
					CharacteristicChamferEdgesSetMissingNull = MakeOValue(false),
					CharacteristicVarSetMissingNull = MakeOValue(false),
					MultiCharacteristicSplitt = MakeOValue(false),
					CharacteristicRadiusEnable = MakeOValue(true),
					CharacteristicAngleDimensions = MakeOValue(true),
					CharacteristicRoughnessNullTolerance = MakeOValue(true),
					CharacteristictGdtNullTolerance = MakeOValue(true),
					CharacteristicTheoreticDimensionUseTolerace = MakeOValue(false),
					CharacteristicRoughDimensionUseTolerance = MakeOValue(true),
					CharacteristicAuxiliaryDimensionUseTolerance = MakeOValue(false),
					CharacteristicAuxiliaryDimension = MakeOValue(CreateCharacteristicOptionEnum.NewCharacteristic),
					CharacteristicAttributiveCharacteristic = MakeOValue(CreateCharacteristicOptionEnum.NewStamp),
					CharacteristicInfotextCharacteristic = MakeOValue(CreateCharacteristicOptionEnum.NewCharacteristic),
					CharacteristicDimensionNominalValueNull = MakeOValue(CreateCharacteristicOptionEnum.NewCharacteristic),
					CharacteristicDimensionWithoutTolerance = MakeOValue(CreateCharacteristicOptionEnum.NewStamp),
					CharacteristicTheoreticDimension = MakeOValue(CreateCharacteristicOptionEnum.NewCharacteristic),
					CharacteristicRoughDimension = MakeOValue(CreateCharacteristicOptionEnum.NewStamp),
					CharacteristicControlDimension = MakeOValue(CreateCharacteristicOptionEnum.NewStamp),
					CharacteristicMinMax = MakeOValue(MinMaxOptionEnum.SetToDefaultValue),
					CharacteristicMinMaxNullTolerance = MakeOValue(true),
					CharacteristicRoughness = MakeOValue(SetValueOptionEnum.CharacteristicSetValues),
					CharacteristicGeometricDimensioningTolerancing = MakeOValue(SetValueOptionEnum.CharacteristicSetValues),
					CharacteristicCreateWithMinimumDecimalPlaces = MakeOValue(0),
					RoughnessDictionary = MakeOValue
						(
							new ObservableCollection<RoughnessDictionary>
							{
								new RoughnessDictionary("x", "Rz  4"),
								new RoughnessDictionary("y", "Rz  25"),
								new RoughnessDictionary("z", "Rz  100"),
							}
						),
					TitlePattern = MakeOValue("{CL} {CLSY} {N} {M} {REF}"),
					TitlePatternAttributive = MakeOValue("{CL} {TXT}"),
					TitlePatternMappings = MakeOValue(new Dictionary<string, string>
					{
						{ "Infotext", "{TXT}" }
					}),
					DefaultStampStartValue = MakeOValue(1),
					DefaultStampIncrementSetting = MakeOValue(1),
					MinimumStampNumberDigits = MakeOValue(0),
					StampPrefix = MakeOValue(""),
					StampPostfix = MakeOValue(""),
					AllowMultipleCharacteristicTags = MakeOValue(true),
					LicenseServerUrl = MakeOValue("https://localhost:6781/"),
					ExcelReportsPath = MakeOValue(Path.Combine(SpecialFolders.ProgramDataFolder, "ExcelReports")),
					ExportDrawingOnSave = MakeOValue(false),
					ExportStampsOnSave = MakeOValue(false),
					GraphicsExportDrawing = MakeOValue
					(
						new TargetParameter()
						{
							Format = "Png",
							Mode = "Drawing",
							ImageOptions = new ImageOptions
							{
								Bit = 24,
								Width = 4096,
								Height = 3072,
							}
						}
					),
					GraphicsExportStamps = MakeOValue
					(
						new TargetParameter()
						{
							Format = "Png",
							Mode = "Stamps",
							ImageOptions = new ImageOptions
							{
								Bit = 24,
								Width = 1800,
								Height = 1200,
							}
						}
					),
					RecentDocumentPath = MakeOValue(Path.Combine(SpecialFolders.ProgramDataFolder, "Examples")),
					MergedCharacteristicNumber = MakeOValue(NumberOptionEnum.NumberSeparator),
					RecentFiles = MakeOValue((ICollection<RecentFile>)new List<RecentFile>()),
					AutosaveEnabled = MakeOValue(false),
					AutosaveInterval = MakeOValue(10),
					AutomaticTransfer = MakeOValue(true),
					DefaultLengthToleranceTable = MakeOValue(new Guid("220afa39-edd9-44b9-8958-b73530963f6e")),
					DefaultLengthToleranceTableColumn = MakeOValue("m"),
					DefaultRoundnessToleranceTable = MakeOValue(new Guid("cb6459a1-887b-42fa-a754-83eec9316280")),
					DefaultRoundnessToleranceTableColumn = MakeOValue("m"),
					DefaultAngleToleranceTable = MakeOValue(new Guid("a701bafb-5aa4-47f2-a90c-6ed5153fe3fd")),
					DefaultAngleToleranceTableColumn = MakeOValue(""),
					MonochromeModeEnabled = MakeOValue(true),
					AllowDuplicateInspectionPlanVersions = MakeOValue(false),
					AllowTestPlanVersionsNumberChange = MakeOValue(true),
					AllowCompareWithNewerVersions = MakeOValue(false),
					CadViewBackgroundColor = MakeOValue(Colors.White),
					CsvExportHeaderRow = MakeOValue(false),
					SignificantDigitsDefault = MakeOValue(3u),
					SignificantDigitsOne = MakeOValue(4u),
					PdfDefaultImportSetting = MakeOValue("Ask"),
					MultiLayoutDefaultImportSetting = MakeOValue("Ask"),
					SuppressFontReplacementNotification = MakeOValue(false),
					MultisamplingLevel = MakeOValue(16),
					CharacteristicUseRoundnessOrLengthToleranceForRadius = MakeOValue(true),
					RecentExportPath = MakeOValue(""),
					DefaultImportPdfAsRasterImage = MakeOValue(false),
					DefaultImportPdfAsRasterImageColorDepth = MakeOValue(0),
					DefaultImportPdfAsRasterImageDpi = MakeOValue(150),
					UseMipmappingForPaletteImages = MakeOValue(true),
					DefaultProjectFolder = MakeOValue(""),
					AfterLoadMacros = MakeOValue(new[]
					{
						"PURGE ALL * N",
						"REPLACERGBWITHPALETTECOLOR",
						"HIDE_LARGE_COORDS",
						"CUSTOMERZF_BLOCKSEARCHANDEXPLODE",
						"BSYSTEMLABELCREATEBLOCKS",
						"BSYSTEMLABELSEARCHANDCREATE",
						"CORRECTGDT",
						"CREO_CORRECTGDT",
						"CREO_CORRECTDIMENSIONS",
						"CREO_CORRECTEDGES"
					}),
					AfterOpenMacros = MakeOValue(Array.Empty<string>()),
					AutoExplodeNestedGeometry = MakeOValue(true),
					UseExcelForTableExport = MakeOValue(true),
					TransferDirectlyToExcel = MakeOValue(false),
					OpenExcelAfterExport = MakeOValue(true),
					RecentExcelExportTemplate = MakeOValue("TELVATEC_Report_2024.xltx"),
					ActiveUserSessionsVisible = MakeOValue(false),
					StampExportFilenamePattern = MakeOValue("{GUID}"),
					PdfExportTextAsGeometry = MakeOValue(false),
					ConfirmCharacteristicDelete = MakeOValue(false),
					DisplayViewTools = MakeOValue(true),
					InspectionPlanVersionAttributes = MakeOValue<ICollection<InspectionPlanVersionAttribute>>(DefaultInspectionPlanVersionAttributes.Get),
					CharacteristicVariableCharacteristic = MakeOValue(CreateCharacteristicOptionEnum.NewStamp),
					NewCharDlgShowAdditionalSymbols = MakeOValue(false),
					ProjectTemplatesPath = MakeOValue(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "infra-Convert Templates")),
					RemoveInsignificantTrailingZeros = MakeOValue(true),
					DfdFileExtension = MakeOValue("dfd"),
					DfdFileAdvancedFormat = MakeOValue(false),
					AnnotationTemplates = new ObservableList<DocumentAnnotation>(),
					ExportAnnotations = MakeOValue(true),
					AnnotationsEnabled = MakeOValue(false),
					RecentAnnotationImagePath = MakeOValue(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "infra-Convert Templates")),
					ProjectBackupEnabled = MakeOValue(true),
					ProjectBackupInterval = MakeOValue(10),
					ProjectBackupCount = MakeOValue(10),
					RedGreenColorPalette = MakeOValue(ApplicationSettingMenuConstants.ColorPaletteRedGreen),
					RedGreenVisualization = MakeOValue(RedGreenVisualization.AllCharacteristics),
					RedGreenCompareMode = MakeOValue(RedGreenCompareMode.AfterApplyStamp),
					RenderType = MakeOValue(RenderTypeEnum.Dx11),
					GraphicsAdapter = MakeOValue(-1),
					Filters = new ObservableList<ExportFilterNode>(),
					CharacteristicCreateAnglesDecimal = MakeOValue(false),
					StampDialogShowToleranceTables = MakeOValue(false),
					StampDialogCollapsed = MakeOValue(false),
					ToleranceTableShortcuts = new ObservableList<ToleranceTableShortcut>()
				};
				// Clears change marks on the new values, so a default instance starts with nothing
				// flagged as changed.
				settings.ResetChanged();
				return settings;
			}
		}

		private static ObservableValue<T> MakeOValue<T>(T value) => new ObservableValue<T>(value);

		/// <summary>
		/// Convenience overloads that log the full file text and allow 10 read attempts.
		/// </summary>
		public T DeserializeFromJson<T>(string filePath, params JsonConverter[] converter) => DeserializeFromJson<T>(filePath, converter, true, 10);

		public T DeserializeFromJson<T>(string filePath, IEnumerable<JsonConverter> converter) => DeserializeFromJson<T>(filePath, converter.ToArray(), true, 10);

		/// <summary>
		/// An IOException is retried after 500 ms, so 10 attempts sleep about 5 seconds in total
		/// before default(T) is returned; with maximumRetries of 0 or less, default(T) is returned
		/// at once. Any other exception is logged as fatal and rethrown wrapped in
		/// FileLoadException.
		/// </summary>
		public T DeserializeFromJson<T>(string filePath, JsonConverter[] converter, bool fulltextToLogfile, int maximumRetries)
		{
			for (int i = 0; i < maximumRetries; i++)
			{
				try
				{
					var jsonFile = File.ReadAllText(filePath);

					// The file text is logged on a pool thread while parsing runs. It is awaited
					// before the JSON errors are logged so the full text comes first, and a fault
					// in that task surfaces through the general catch as FileLoadException.
					var logging = fulltextToLogfile ? Task.Run(() => _logger.Info("Loading file " + filePath + ": " + jsonFile.Replace(Environment.NewLine, string.Empty))) : null;
					var errors = new List<string>();
					var res = JsonConvert.DeserializeObject<T>(jsonFile, new JsonSerializerSettings()
					{
						Converters = converter,
						Error = (sender, args) =>
						{
							// Marking each error handled makes the serializer skip the bad member
							// and go on, so a partly invalid file still yields an object; the
							// collected messages are logged afterwards.
							errors.Add(args.ErrorContext.Error.Message);
							args.ErrorContext.Handled = true;
						}
					});
					logging?.GetAwaiter().GetResult();
					foreach (var error in errors)
					{
						_logger.Error("JSON error: " + error);
					}
					return res;
				}
				catch (IOException ex)
				{
					_logger.Error(ex, $"Attempt no {i} to load JSON {filePath} failed. Pausing thread and retry");
					Thread.Sleep(500);
				}
				catch (Exception ex)
				{
					_logger.Fatal("Could not load JSON file " + filePath);
					throw new FileLoadException("Could not load JSON file " + filePath, ex);
				}
			}
			// Reached only when every attempt ended in an IOException.
			return default;
		}

		public string GetConfigDir()
		{
			if (!UseConfigDirOverwrite)
			{
				return SpecialFolders.ProgramDataFolder;
			}

			return _configDirOverride;
		}

		/// <summary>
		/// With an override this returns the same folder as GetConfigDir. That makes the
		/// user-versus-shared checks in the writers and in GetUserOrSystemPath resolve to one file.
		/// </summary>
		public string GetUserConfigDir()
		{
			if (!UseConfigDirOverwrite)
			{
				return SpecialFolders.ApplicationDataFolder;
			}

			return _configDirOverride;
		}

		public void Save()
		{
			SaveSettings();
		}

		/// <summary>
		/// Returns true only when the file was moved into the user folder. An existing user copy
		/// wins and the VirtualStore copy is left untouched, while a missing source or any error
		/// returns false, with errors logged.
		/// </summary>
		private bool MigrateVirtualStoreElement(string target)
		{
			try
			{
				if (File.Exists(Path.Combine(GetUserConfigDir(), target)))
				{
					_logger.Debug("No migration for " + target + " from VirtualStore to AppData as file is already in target directory");
					return false;
				}

				// VirtualStore is where Windows redirects writes to protected folders by
				// non-elevated processes; this path mirrors the program data location.
				var virtualStoreTarget = Path.Combine(Path.Combine(new[]
					{
						Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
						"VirtualStore",
						"ProgramData",
						"TELVATEC GmbH",
						"infra-CONVERT"
					}
				), target);

				if (!File.Exists(virtualStoreTarget))
				{
					return false;
				}

				// The target may include the JsonData subfolder, so its parent is created before
				// the move.
				var uDir = Path.GetDirectoryName(Path.Combine(GetUserConfigDir(), target));
				if (uDir != null)
				{
					Directory.CreateDirectory(uDir);
				}
				File.Move(virtualStoreTarget, Path.Combine(GetUserConfigDir(), target));
				_logger.Info("Migrated " + target + " from VirtualStore to AppData successfully");
				return true;
			}
			catch (Exception e)
			{
				_logger.Error(e, "Migration from VirtualStore to AppData failed");
				return false;
			}
		}

		/// <summary>
		/// Both files are read as sequences of T, and SequenceEqual compares them in order with T's
		/// default equality, so the same items in another order keep the user file. A missing file,
		/// bad JSON or a null result throws inside the try and is only logged.
		/// </summary>
		private void DeleteUserFileIfEqualToSystemFile<T>(string target)
		{
			try
			{
				var userFilePath = Path.Combine(GetUserConfigDir(), target);
				var systemFilePath = Path.Combine(GetConfigDir(), target);
				var userDataDeserialized = JsonConvert.DeserializeObject<IEnumerable<T>>(File.ReadAllText(userFilePath));
				var systemDataDeserialized = JsonConvert.DeserializeObject<IEnumerable<T>>(File.ReadAllText(systemFilePath));

				if (userDataDeserialized.SequenceEqual(systemDataDeserialized))
				{
					File.Delete(userFilePath);
				}
			}
			catch (Exception e)
			{
				_logger.Error("Error while cleaning up migrated File " + target, e);
			}
		}

		/// <summary>
		/// Chooses the user folder when the file exists there, else the shared one. For example,
		/// with a user copy of the tags file, the path points into the user folder until a write
		/// promotes it.
		/// </summary>
		private string GetUserOrSystemPath(string filename)
		{
			var parentPath = File.Exists(Path.Combine(GetUserConfigDir(), filename)) ? GetUserConfigDir() : GetConfigDir();
			return Path.Combine(parentPath, filename);
		}

		/// <summary>
		/// The shared file is loaded first as the baseline. Administrators and override setups stop
		/// there, because they save the full set back to the shared file.
		/// </summary>
		public void Load()
		{
			try
			{
				LoadSettings(Path.Combine(GetConfigDir(), SettingsFilename));

				if (UseConfigDirOverwrite || UserHasAdministrativeRights)
				{
					return;
				}

				// Clearing change marks between the two loads means only what the user file
				// applies after this point counts as changed, which is what SaveSettings writes
				// back for these users.
				Settings.ResetChanged();
				LoadSettings(Path.Combine(GetUserConfigDir(), SettingsFilename));
			}
			catch (Exception e)
			{
				// Any failure, including FileLoadException from an unreadable file, keeps whatever
				// was applied so far and does not stop construction.
				_logger.Error(e, "LoadSettings failed");
			}
		}

		/// <summary>
		/// A missing file is only a warning. With keepChangedSettings, the predicate skips targets
		/// already marked changed, so loaded values do not overwrite edits made in this session;
		/// without it, every value is taken. Deserialization exceptions propagate to the caller,
		/// while errors from applying are logged.
		/// </summary>
		public void LoadSettings(string filePath, bool keepChangedSettings = false)
		{
			if (!File.Exists(filePath))
			{
				_logger.Warn("Settings file " + filePath + " does not exist");
				return;
			}

			var newSettings = DeserializeFromJson<SettingsFile>(filePath, Array.Empty<JsonConverter>(), true, 10);
			try
			{
				Settings.Add(newSettings, (_, target) => !keepChangedSettings || !target.HasChanged);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Applying settings failed");
			}
		}

		private bool UseConfigDirOverwrite => !String.IsNullOrEmpty(_configDirOverride);

		/// <summary>
		/// Evaluated on every access from the current Windows token. Under UAC a non-elevated
		/// administrator is not in the role, so such a session counts as a normal user.
		/// </summary>
		public bool UserHasAdministrativeRights
		{
			get
			{
				var identity = WindowsIdentity.GetCurrent();
				var principal = new WindowsPrincipal(identity);
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		/// <summary>
		/// Administrators and override setups write the whole settings object to the shared file.
		/// Other users write only GetChanged() to their own file, so the shared baseline stays the
		/// source for untouched values. Exceptions are logged, not thrown.
		/// </summary>
		public void SaveSettings()
		{
			_logger.Info("SaveSettings");

			var serverInstall = UserHasAdministrativeRights || UseConfigDirOverwrite;

			try
			{
				if (serverInstall)
				{
					WriteSettings(Settings, Path.Combine(GetConfigDir(), SettingsFilename));
					_logger.Info("Settings written to " + GetConfigDir());
				}
				else
				{
					WriteSettings(Settings.GetChanged(), Path.Combine(GetUserConfigDir(), SettingsFilename));
					_logger.Info("Settings written to " + GetUserConfigDir());
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// Overwrites the file with whatever Serialize returns; the folder must already exist.
		/// </summary>
		public static void WriteSettings(SettingsFile settings, string path)
		{
			File.WriteAllText(path, settings.Serialize());
		}
	}
}
