using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataClasses.Settings;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Telvatec.Syretia.CrossCutting.Settings
{
  /// <summary>
  /// User preferences held as observable wrapper properties. The merge, change-tracking, count and
  /// reset methods find these properties by reflection over the public properties, so any new one
  /// deriving from ObservableValueBase joins them without further code.
  /// </summary>
  public class SettingsFile
  {
    /// <summary>
    /// Leaves every property null. Each one stays null until it is assigned or filled by JSON
    /// deserialization, which is why every reflective method here tolerates null wrappers.
    /// </summary>
    public SettingsFile()
    {
    }

    public ObservableValue<CultureInfo> Culture { get; set; }
    public ObservableValue<string> ToleranceTablePath { get; set; }
    public ObservableValue<bool> CharacteristicChamferVariable { get; set; }
    public ObservableValue<bool> CharacteristicChamferEdges { get; set; }
    public ObservableValue<bool> CharacteristicChamferEdgesSetMissingNull { get; set; }
    public ObservableValue<bool> CharacteristicVarSetMissingNull { get; set; }
    /// <summary>
    /// Multi-Merkmale aufsplitten
    /// </summary>
    public ObservableValue<bool> MultiCharacteristicSplitt { get; set; }
    public ObservableValue<bool> CharacteristicRadiusEnable { get; set; }
    public ObservableValue<bool> CharacteristicAngleDimensions { get; set; }
    public ObservableValue<bool> CharacteristicRoughnessNullTolerance { get; set; }
    public ObservableValue<bool> CharacteristictGdtNullTolerance { get; set; }
    public ObservableValue<bool> CharacteristicTheoreticDimensionUseTolerace { get; set; }
    public ObservableValue<bool> CharacteristicRoughDimensionUseTolerance { get; set; }
    public ObservableValue<bool> CharacteristicAuxiliaryDimensionUseTolerance { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicAuxiliaryDimension { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicAttributiveCharacteristic { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicInfotextCharacteristic { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicDimensionNominalValueNull { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicDimensionWithoutTolerance { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicTheoreticDimension { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicRoughDimension { get; set; }
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicControlDimension { get; set; }
    public ObservableValue<MinMaxOptionEnum> CharacteristicMinMax { get; set; }
    public ObservableValue<bool> CharacteristicMinMaxNullTolerance { get; set; }
    public ObservableValue<SetValueOptionEnum> CharacteristicRoughness { get; set; }
    public ObservableValue<SetValueOptionEnum> CharacteristicGeometricDimensioningTolerancing { get; set; }
    public ObservableValue<int> CharacteristicCreateWithMinimumDecimalPlaces { get; set; }
    public ObservableValue<ObservableCollection<RoughnessDictionary>> RoughnessDictionary { get; set; }

    public ObservableValue<string> TitlePattern { get; set; }
    public ObservableValue<string> TitlePatternAttributive { get; set; }
    public ObservableValue<Dictionary<string, string>> TitlePatternMappings { get; set; }
    public ObservableValue<int> DefaultStampStartValue { get; set; }
    public ObservableValue<int> DefaultStampIncrementSetting { get; set; }
    public ObservableValue<int> MinimumStampNumberDigits { get; set; }
    public ObservableValue<string> StampPrefix { get; set; }
    public ObservableValue<string> StampPostfix { get; set; }
    public ObservableValue<bool> AllowMultipleCharacteristicTags { get; set; }

    public ObservableValue<string> LicenseServerUrl { get; set; }

    public ObservableValue<string> ExcelReportsPath { get; set; }

    // Graphics settings
    public ObservableValue<bool> ExportDrawingOnSave { get; set; }
    public ObservableValue<bool> ExportStampsOnSave { get; set; }
    public ObservableValue<TargetParameter> GraphicsExportDrawing { get; set; }
    public ObservableValue<TargetParameter> GraphicsExportStamps { get; set; }
    public ObservableValue<string> RecentDocumentPath { get; set; }
    public ObservableValue<NumberOptionEnum> MergedCharacteristicNumber { get; set; }
    public ObservableValue<ICollection<RecentFile>> RecentFiles { get; set; }
    public ObservableValue<bool> AutosaveEnabled { get; set; }
    public ObservableValue<int> AutosaveInterval { get; set; }
    public ObservableValue<bool> AutomaticTransfer { get; set; }
    public ObservableValue<Guid> DefaultLengthToleranceTable { get; set; }
    public ObservableValue<string> DefaultLengthToleranceTableColumn { get; set; }
    public ObservableValue<Guid> DefaultRoundnessToleranceTable { get; set; }
    public ObservableValue<string> DefaultRoundnessToleranceTableColumn { get; set; }
    public ObservableValue<Guid> DefaultAngleToleranceTable { get; set; }
    public ObservableValue<string> DefaultAngleToleranceTableColumn { get; set; }
    public ObservableValue<bool> MonochromeModeEnabled { get; set; }
    public ObservableValue<bool> AllowDuplicateInspectionPlanVersions { get; set; }
    public ObservableValue<bool> AllowTestPlanVersionsNumberChange { get; set; }
    public ObservableValue<bool> AllowCompareWithNewerVersions { get; set; }
    public ObservableValue<Color> CadViewBackgroundColor { get; set; }
    public ObservableValue<bool> CsvExportHeaderRow { get; set; }
    public ObservableValue<uint> SignificantDigitsDefault { get; set; }
    public ObservableValue<uint> SignificantDigitsOne { get; set; }
    /// <summary>
    /// Beim Import der PDF-Datei auszuführende Aktion (z.B. Rasterbild, Zeichnung, fragen) (Message, raster, Vector)
    /// </summary>
    public ObservableValue<string> PdfDefaultImportSetting { get; set; }
    /// <summary>
    /// Beim Import von mehreren DXF-Layouts auszuführende Aktion (z.B. ale Layout importieren, aktives Layout, fragen) (Message, all, active)
    /// </summary>
    public ObservableValue<string> MultiLayoutDefaultImportSetting { get; set; }
    /// <summary>
    /// Nicht mehr anzeigen, dass ein DXF-Font nicht installiert ist und durch Courier New ersetzt wird.
    /// </summary>
    public ObservableValue<bool> SuppressFontReplacementNotification { get; set; }
    public ObservableValue<int> MultisamplingLevel { get; set; }
    /// <summary>
    /// Die Verwendung von Radius-Toleranz zulassen
    /// </summary>
    public ObservableValue<bool> CharacteristicUseRoundnessOrLengthToleranceForRadius { get; set; }
    public ObservableValue<string> RecentExportPath { get; set; }

    /// <summary>
    /// Gibt an, ob standardmäßig PDF-Dateien aus Zeichnungs- bzw. als Rasterbild-Elemente importiert werden sollen.
    /// </summary>
    public ObservableValue<bool> DefaultImportPdfAsRasterImage { get; set; }

    /// <summary>
    /// Der Standard-Farbraum für Rasterimporte in Bit/Pixel.
    /// </summary>
    public ObservableValue<int> DefaultImportPdfAsRasterImageColorDepth { get; set; }

    /// <summary>
    /// Die Standard-Auflösung in dpi für Rasterimporte.
    /// </summary>
    public ObservableValue<int> DefaultImportPdfAsRasterImageDpi { get; set; }

    public ObservableValue<bool> UseMipmappingForPaletteImages { get; set; }

    public ObservableValue<string> DefaultProjectFolder { get; set; }

    /// <summary>
    /// Makros die nach dem Laden ausgeführt werden.
    /// </summary>
    public ObservableValue<string[]> AfterLoadMacros { get; set; }

    /// <summary>
    /// Makros die nach dem "Öffnen" ausgeführt werden.
    /// </summary>
    public ObservableValue<string[]> AfterOpenMacros { get; set; }

    /// <summary>
    /// Verschachtelung von Gruppenreferenzen bei DXF-Importen automatisch auflösen.
    /// </summary>
    public ObservableValue<bool> AutoExplodeNestedGeometry { get; set; }

    /// <summary>
    /// Der Modus des Tabellen-Exportes.
    /// If false: CSV-Export
    /// If true: Verwendung von Excel
    /// Wenn die Verwendung von Excel deaktiviert wurde, wird diese Einstellung auf false gesetzt.
    /// Die Einstellung wird nicht verwendet, solange die Verwendung von Excel deaktiviert ist.
    /// </summary>
    public ObservableValue<bool> UseExcelForTableExport { get; set; }

    /// <summary>
    /// If true: Daten werden direkt nach Excel exportiert.
    /// If false: Die Dateien für Excel werden erstellt, aber es erfolgt kein Transfer.
    /// </summary>
    public ObservableValue<bool> TransferDirectlyToExcel { get; set; }

    /// <summary>
    /// Die Excel-Datei wird nach dem Export automatisch geöffnet.
    /// Die Einstellung wird nicht verwendet, solange der Direkt-Transfer nach Excel deaktiviert ist.
    /// </summary>
    public ObservableValue<bool> OpenExcelAfterExport { get; set; }

    /// <summary>
    /// Die zuletzt verwendete Excel-Vorlage für den Export unter Verwendung von Excel.
    /// </summary>
    public ObservableValue<string> RecentExcelExportTemplate { get; set; }

    /// <summary>
    /// Zeigt alle attiven Sitzungen im LockManager an.
    /// </summary>
    public ObservableValue<bool> ActiveUserSessionsVisible { get; set; }

    /// <summary>
    /// Pattern für den Dateinamen nach Stempel-Export.
    /// "{IPT}" Prüfplan-Titel
    /// "{IPV}" Prüfplan-Version
    /// "{STAMPTXT}" Stempel-Text
    /// "{GUID}" Stempel-Id
    /// </summary>
    public ObservableValue<string> StampExportFilenamePattern { get; set; }

    /// <summary>
    /// Die PDF-Exportoption Text als Geometrie speichern.
    /// </summary>
    public ObservableValue<bool> PdfExportTextAsGeometry { get; set; }

    /// <summary>
    /// Nachfragen vor dem Löschen eines Merkmals.
    /// </summary>
    public ObservableValue<bool> ConfirmCharacteristicDelete { get; set; }

    /// <summary>
    /// Anzeigen des Werkzeug- und Kamera-Panels in der Ansicht.
    /// </summary>
    public ObservableValue<bool> DisplayViewTools { get; set; }
    /// <summary>
    /// Prüfplanversion Merkmale in der Datenbank.
    /// </summary>
    public ObservableValue<ICollection<InspectionPlanVersionAttribute>> InspectionPlanVersionAttributes { get; set; }

    /// <summary>
    /// Der Merkmalstyp für die Einstellung CharacteristicVariableCharacteristic.
    /// </summary>
    public ObservableValue<CreateCharacteristicOptionEnum> CharacteristicVariableCharacteristic { get; set; }

    /// <summary>
    /// Weitere Optionen im New Characteristic Dialog anzeigen.
    /// </summary>
    public ObservableValue<bool> NewCharDlgShowAdditionalSymbols { get; set; }

    /// <summary>
    /// Pfad-String, der die Projekt-Templates enthält.
    /// </summary>
    public ObservableValue<string> ProjectTemplatesPath { get; set; }

    /// <summary>
    /// Bei Toleranz- und Maximalmaßangaben nachfolgende Nullen entfernen.
    /// </summary>
    public ObservableValue<bool> RemoveInsignificantTrailingZeros { get; set; }
    /// <summary>
    /// Wert der Dateierweiterung (exkl. Punkt).
    /// </summary>
    public ObservableValue<string> DfdFileExtension { get; set; }

    /// <summary>
    /// Gibt an, ob erweitertes Dateiformat verwendet werden soll.
    /// </summary>
    public ObservableValue<bool> DfdFileAdvancedFormat { get; set; }

    /// <summary>
    /// Vordefinierte Anmerkungen.
    /// </summary>
    public ObservableList<DocumentAnnotation> AnnotationTemplates { get; set; }

    /// <summary>
    /// Anmerkungen exportieren (Bitmap/PDF/Dxf).
    /// </summary>
    public ObservableValue<bool> ExportAnnotations { get; set; }

    /// <summary>
    /// Export beim Speichern aktiv.
    /// </summary>
    public ObservableValue<bool> AnnotationsEnabled { get; set; }

    /// <summary>
    /// Pfad zum zuletzt verwendeten Anmerkungsbild.
    /// </summary>
    public ObservableValue<string> RecentAnnotationImagePath { get; set; }

    /// <summary>
    /// Automatische Sicherungskopie aktivieren.
    /// </summary>
    public ObservableValue<bool> ProjectBackupEnabled { get; set; }
    /// <summary>
    /// Intervall der Backup Funktion in Minuten.
    /// </summary>
    public ObservableValue<int> ProjectBackupInterval { get; set; }
    /// <summary>
    /// Anzahl der zu erstellenden Sicherungsdateien.
    /// </summary>
    public ObservableValue<int> ProjectBackupCount { get; set; }

    /// <summary>
    /// Gibt die in der Rot-/Grün-Darstellung verwendete Farbpalette an.
    /// </summary>
    public ObservableValue<Color[]> RedGreenColorPalette { get; set; }

    /// <summary>
    /// Gibt die in der Rot-/Grün-Darstellung verwendete Visualisierungsart an.
    /// </summary>
    public ObservableValue<RedGreenVisualization> RedGreenVisualization { get; set; }

    /// <summary>
    /// Gibt die im Visualiesierungsmodus "Comparation" verwendete Vergleichsart an.
    /// </summary>
    public ObservableValue<RedGreenCompareMode> RedGreenCompareMode { get; set; }

    /// <summary>
    /// Gibt an, welche Render-Technologie zur Visualisierung des Modells verwendet wird.
    /// </summary>
    public ObservableValue<RenderTypeEnum> RenderType { get; set; }

    ///<summary>
    /// Der Grafikadapter, der in SYRETIA verwendet wird
    ///</summary>
    public ObservableValue<int> GraphicsAdapter { get; set; }


    public ObservableList<ExportFilterNode> Filters { get; set; }

    /// <summary>
    /// Angabe erzeugen als Dezimalzahl (e.g. 119°45')
    /// </summary>
    public ObservableValue<bool> CharacteristicCreateAnglesDecimal { get; set; }

    /// <summary>
    /// Soll im Stempeldialog beim Toleranztabelleneditieren eine Tabellenvorschau angezeigt werden?
    /// </summary>
    public ObservableValue<bool> StampDialogShowToleranceTables { get; set; }

    /// <summary>
    /// Der Stempeldialog wird verkleinert dargestellt.
    /// </summary>
    public ObservableValue<bool> StampDialogCollapsed { get; set; }

    /// <summary>
    /// Liste der Toleranztabellen-Shortcuts.
    /// </summary>
    public ObservableList<ToleranceTableShortcut> ToleranceTableShortcuts { get; set; }

    /// <summary>
    /// Merges values from other into this instance, property by property, through AddValue. A
    /// property is touched only if its type derives from ObservableValueBase, exposes a non-null
    /// public static ValueType, and is non-null on both sides. Everything else is skipped silently.
    /// </summary>
    public void Add(SettingsFile other, Func<ObservableValueBase, ObservableValueBase, bool> predicate = null)
    {
      // Reflects over SettingsFile rather than GetType(), so properties added by a derived class
      // are never merged.
      foreach (var pInfo in typeof(SettingsFile).GetProperties())
      {
        var pType = pInfo.PropertyType;

        if (pType.IsSubclassOf(typeof(ObservableValueBase)))
        {
          // The static ValueType lookup acts as a filter: a wrapper type without it, or returning
          // null, is left out of the merge even though it derives from ObservableValueBase.
          var type = pType.GetProperty("ValueType", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)?.GetGetMethod()?.Invoke(null, null) as System.Type;
          if (type != null)
          {
            var otherValue = pInfo.GetValue(other) as ObservableValueBase;
            var property = pInfo.GetValue(this) as ObservableValueBase;
            // A property missing on either side is skipped rather than created, so the merge never
            // adds wrappers that this instance lacks.
            if (otherValue != null && property != null)
            {
              // The predicate receives the source wrapper first and the target second. A null
              // predicate merges every eligible property.
              if (predicate == null || predicate(otherValue, property))
              {
                property.AddValue(otherValue.GetValue());
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns a copy in which each wrapper is replaced by whatever its GetChanged returns. This
    /// instance's own property references are left unchanged.
    /// </summary>
    public SettingsFile GetChanged()
    {
      // MemberwiseClone is shallow, so the copy starts out sharing every wrapper instance with
      // this one. Only the properties reassigned in the loop stop being shared; non-wrapper values
      // stay shared.
      var changedSettings = ((SettingsFile)MemberwiseClone());

      foreach (var pInfo in typeof(SettingsFile).GetProperties())
      {
        // Unlike Add, Count and ResetChanged, this checks the runtime value with "as" instead of
        // the declared type. Null properties are therefore skipped and stay null in the copy.
        var observable = pInfo.GetValue(changedSettings) as ObservableValueBase;
        if (observable != null)
        {
          // Writes to the copy, not to this, so the live settings keep their wrappers.
          pInfo.SetValue(changedSettings, observable.GetChanged());
        }
      }

      return changedSettings;
    }

    /// <summary>
    /// Counts the properties whose declared type derives from ObservableValueBase and for which the
    /// predicate returns true. The ValueType filter used by Add is not applied here.
    /// </summary>
    public int Count(Func<ObservableValueBase, bool> predicate)
    {
      // A property whose value is null is still passed to the predicate, as null, so the predicate
      // has to accept null.
      return typeof(SettingsFile).GetProperties().Count(p => p.PropertyType.IsSubclassOf(typeof(ObservableValueBase)) && predicate(p.GetValue(this) as ObservableValueBase));
    }

    /// <summary>
    /// Calls ResetChanged on every non-null wrapper property of this instance. Null properties are
    /// skipped.
    /// </summary>
    public void ResetChanged()
    {
      foreach (var pInfo in typeof(SettingsFile).GetProperties())
      {
        if (pInfo.PropertyType.IsSubclassOf(typeof(ObservableValueBase)))
        {
          var observable = pInfo.GetValue(this) as ObservableValueBase;
          if (observable != null)
          {
            observable.ResetChanged();
          }
        }

      }
    }

    /// <summary>
    /// JSON for persisting: null properties are omitted, and enum values are written as their names
    /// rather than numbers. Changing these settings changes the file format.
    /// </summary>
    public string Serialize()
    {
      return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings()
      {
        NullValueHandling = NullValueHandling.Ignore,
        Converters = { new StringEnumConverter() },
      });
    }

    /// <summary>
    /// A deep copy through a JSON round trip, so the result shares no wrapper instances with this
    /// one, unlike the shallow start of GetChanged. It uses default serializer settings rather than
    /// those of Serialize, so this intermediate JSON is not the saved format; only what round-trips
    /// through Newtonsoft.Json survives the copy.
    /// </summary>
    public SettingsFile Clone()
    {
      return JsonConvert.DeserializeObject<SettingsFile>(JsonConvert.SerializeObject(this));
    }
  }
}
