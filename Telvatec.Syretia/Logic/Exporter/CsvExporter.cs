/*
 * Writes one inspection plan version to a semicolon-separated ISO-8859-1 file. Export first clears
 * the target file and optionally shows the export dialog. It then asks TableCreator for the
 * filtered characteristic rows, with characters outside U+0020–U+00FF stripped, and writes an
 * optional two-line part header followed by the characteristic table. The header is written with
 * File.WriteAllText and the table is appended by a second writer, so the header must come first:
 * swapping the two calls would let the header overwrite the table.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses.Json;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Telvatec.Syretia.Ui.ViewModels;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Telvatec.Syretia.Logic.Exporter;

public class CsvExporter : IExporter
{
  private readonly ILogging _logger;
  private readonly ILocalization _localization;
  private readonly TableCreator _tableCreator;
  private readonly IViewModelFactory _viewModelFactory;
  private readonly IDialogService _dialogService;

  public CsvExporter(ILogging logger, ILocalization localization, TableCreator tableCreator, IViewModelFactory viewModelFactory, IDialogService dialogService)
  {
    _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
    _localization = localization ?? throw new System.ArgumentNullException(nameof(localization));
    _tableCreator = tableCreator ?? throw new System.ArgumentNullException(nameof(tableCreator));
    _viewModelFactory = viewModelFactory ?? throw new System.ArgumentNullException(nameof(viewModelFactory));
    _dialogService = dialogService ?? throw new System.ArgumentNullException(nameof(dialogService));
  }

  public void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false)
  {
    _logger.Trace();
    // Creating the parent folder lets a path into a new folder succeed; a bare file name gives an
    // empty directory and skips this step.
    string directory = Path.GetDirectoryName(target.Path);
    if (!string.IsNullOrWhiteSpace(directory))
    {
      Directory.CreateDirectory(directory);
    }

    // always create a new file
    if (File.Exists(target.Path))
    {
      // Deleting matters because CreateCsv appends: when no header is written, old content would
      // otherwise stay in front of the new table.
      File.Delete(target.Path);
    }

    // hint to show metadata and filters before export
    if (target.ExportHint == ExportHints.ShowInspectionPlanDataAndFilters && !isCommandLineMode)
    {
      IExportInspectionPlanViewModel viewModel = _viewModelFactory.CreateExportInspectionPlanViewModel(inspectionPlanVersion, target);
      viewModel.ShowExportDialog();
    }

    // Removes every character outside U+0020–U+00FF, including tabs and line breaks, together with
    // any whitespace right after it; for example "≤ 5" becomes "5", while "Ø 5" is kept because Ø
    // lies inside the range.
    Regex nonANSI = new Regex(@"[^\u0020-\u00FF]\s*", RegexOptions.Compiled);

    string RemoveNonAnsi(string s)
    {
      if (s == null)
      {
        return null;
      }

      return nonANSI.Replace(s, string.Empty);
    }

    // The stripping function is handed over as a delegate. A null result ends the export after the
    // old file was already deleted, so no file is left at the target path.
    List<TableExportCharacteristic> tableCharacteristics = _tableCreator.GetTableCharacteristics(inspectionPlanVersion, target.LanguageCode, RemoveNonAnsi, true, target.Filter);
    if (tableCharacteristics == null)
    {
      return;
    }

    CreateCsvHeader(target.CsvHeader, target.Path);

    CreateCsv(tableCharacteristics, target.Path);
  }

  public bool CanExport(string format)
  {
    // Matches "CSV" in any letter case; a null format gives false.
    return string.Equals(format, "CSV", System.StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Callers must export one version per call.
  /// </summary>
  public bool CanExportAllInspectionPlanVersionsAtOnce => false;

  private void CreateCsvHeader(CsvHeader header, string path)
  {
    if (header == null)
      return;
    if (string.IsNullOrWhiteSpace(path))
      return;
    if (_localization == null)
      return;

    // Builds two lines, localized titles and then the header values. Every field is followed by
    // ';', so each line ends with a trailing delimiter, and the values are written as they are,
    // with no quoting.
    StringBuilder sb = new StringBuilder();
    sb.Append(_localization.GetLocalizedStringFromResource("UIResources", "PartNumberTitle"));
    sb.Append(";");
    sb.Append(_localization.GetLocalizedStringFromResource("UIResources", "PartDescriptionTitle"));
    sb.Append(";");
    sb.Append(_localization.GetLocalizedStringFromResource("UIResources", "PartAmendmentStatusTitle"));
    sb.Append(";");
    sb.Append(_localization.GetLocalizedStringFromResource("UIResources", "DrawingNumberTextTitle"));
    sb.Append(";");
    sb.Append(_localization.GetLocalizedStringFromResource("UIResources", "DrawingChange"));
    sb.Append(";");
    sb.Append(_localization.GetLocalizedStringFromResource("UIResources", "RemarkTitle"));
    sb.Append(";");
    sb.AppendLine(string.Empty);

    sb.Append(header.PartNumber);
    sb.Append(";");
    sb.Append(header.PartDescription);
    sb.Append(";");
    sb.Append(header.PartAmendmentStatus);
    sb.Append(";");
    sb.Append(header.DrawingNumber);
    sb.Append(";");
    sb.Append(header.DrawingChange);
    sb.Append(";");
    sb.Append(header.Remark);
    sb.Append(";");
    sb.AppendLine(string.Empty);
    string content = sb.ToString();
    if (string.IsNullOrWhiteSpace(content))
      return;

    // Creates or overwrites the file, so this block always starts it.
    File.WriteAllText(path, content, Encoding.GetEncoding(28591)); // Characterset ISO-8859-1
  }

  private void CreateCsv(IEnumerable<TableExportCharacteristic> characteristics, string path)
  {
    if (characteristics == null)
      return;
    if (string.IsNullOrWhiteSpace(path))
      return;

    // Append mode places the table after the header block. If the header was skipped, this writer
    // creates the file.
    using (TextWriter writer = new StreamWriter(path, true, Encoding.GetEncoding(28591))) // Characterset ISO-8859-1
    {
      // CurrentCulture governs how numbers and dates are formatted, while the delimiter is fixed
      // to ';' instead of following the culture.
      CsvConfiguration config = new CsvConfiguration(CultureInfo.CurrentCulture)
      {
        Delimiter = ";"
      };
      CsvWriter csvWriter = new CsvWriter(writer, config);
      // The map decides which members become columns and their localized header names.
      // WriteRecords then writes that header row and one row per characteristic.
      csvWriter.Context.RegisterClassMap(new TableExportCharacteristicMap(_localization));

      csvWriter.WriteRecords(characteristics);
    }
  }
}
