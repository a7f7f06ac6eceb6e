/*
 * Defines which TableExportCharacteristic members go into the CSV table and the header text of
 * each column. CsvExporter builds a new map for every table it writes, so the headers follow
 * whatever language the localization service returns at that moment. Each header is looked up in
 * the CharacteristicDetails resource, and members without a Map call here are not written at all.
 */
using CsvHelper.Configuration;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses.Json;

namespace Telvatec.Syretia.Logic.Exporter;

/// <summary>
/// Maps 37 columns. CsvHelper orders them by the order of the Map calls, so moving a line moves its
/// column in the file.
/// </summary>
public sealed class TableExportCharacteristicMap : ClassMap<TableExportCharacteristic>
{
  /// <summary>
  /// The localization argument is used without a null check, and every lookup runs once here during
  /// construction, not once per record.
  /// </summary>
  public TableExportCharacteristicMap(ILocalization localization)
  {
    // Only the header text depends on the language; the set and order of columns stay the same, so
    // files written in different languages differ only in their header row.
    Map(m => m.StampText).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "StampText"));
    Map(m => m.Label).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Label"));
    // A resource key can differ from its member's name. Value is headed by the Text entry,
    // UpperLimit by Max, LowerLimit by Min and DrawingQuadrant by FieldNumber; changing a key
    // changes only the header text, not the data written beneath it.
    Map(m => m.Value).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Text"));
    Map(m => m.NominalValue).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "NominalValue"));
    Map(m => m.UpperTolerance).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "UpperTolerance"));
    Map(m => m.LowerTolerance).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "LowerTolerance"));
    Map(m => m.UpperLimit).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Max"));
    Map(m => m.LowerLimit).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Min"));
    Map(m => m.CharacteristicType).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Type"));
    Map(m => m.Class).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "CharacteristicClass"));
    Map(m => m.Fit).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Fit"));
    Map(m => m.Comment).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Comment"));
    Map(m => m.ToleranceTable).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "ToleranceTable"));
    Map(m => m.ToleranceTableColumn).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "ToleranceTableColumn"));
    Map(m => m.DrawingQuadrant).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "FieldNumber"));
    Map(m => m.CharacteristicGraphic).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "CharacteristicGraphic"));
    Map(m => m.CharacteristicTypeId).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "CharacteristicTypeId"));
    Map(m => m.CharacteristicClassId).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "CharacteristicClassId"));
    Map(m => m.CharacteristicId).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "CharacteristicId"));
    Map(m => m.Count).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Count"));
    Map(m => m.SpecialCategoryId).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "SpecialCategoryId"));
    Map(m => m.SpecialCategoryText).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "SpecialCategory"));
    Map(m => m.Tags).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Tag"));
    Map(m => m.Requirement).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Requirement"));
    // Position and Target each supply one localized word that gets a literal " X" or " Y" suffix.
    // For example, a Position entry of "Position" yields the columns "Position X" and "Position
    // Y".
    Map(m => m.PositionX).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Position") + " X");
    Map(m => m.PositionY).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Position") + " Y");
    Map(m => m.TargetX).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Target") + " X");
    Map(m => m.TargetY).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Target") + " Y");
    Map(m => m.Radius).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Radius"));
    Map(m => m.Reference).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Reference"));
    Map(m => m.DrawingSheet).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "DrawingSheet"));
    Map(m => m.SpecialCategoryGuid).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "SpecialCategoryGuid"));
    Map(m => m.NominalUnit).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "NominalUnit"));
    Map(m => m.ToleranceUnit).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "ToleranceUnit"));
    Map(m => m.ClassSymbol).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "ClassSymbol"));
    Map(m => m.MinMax).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "MinMax"));
    // The Conditions column is filled from the ConditionsString member. As the last Map call, it
    // forms the last column of each row.
    Map(m => m.ConditionsString).Name(localization.GetLocalizedStringFromResource("CharacteristicDetails", "Conditions"));
  }
}
