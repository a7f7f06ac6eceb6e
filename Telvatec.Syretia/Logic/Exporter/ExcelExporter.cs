/*
 * Fills an Excel template with inspection plan data and writes the result to the target path.
 * Export gets the characteristic rows from TableCreator and passes them, with the plan version, to
 * CreateExcelTemplate, which picks one of two paths by the UseExcelForTableExport setting. When
 * the setting is false, ClosedXML opens the template, writes every worksheet through sheet.Cell
 * lookups and saves an xlsx or xlsm file, or a semicolon-separated text file taken from the active
 * sheet. When it is true, a hidden Excel COM instance fills the workbook's named ranges, runs a
 * workbook macro and saves in a format chosen from the extension. Both paths take names and values
 * from ExportInfos.ExcelCharacteristicAttributes, ExportInfos.ExcelTestPlanAttributes and the plan
 * version's own Attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Microsoft.Office.Interop.Excel;
using Ninject;
using IExporter = Telvatec.Syretia.Logic.Exporter.Contract.IExporter;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using ClosedXML;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataClasses.Json;
using System.IO;
using Telvatec.Syretia.CrossCutting.Settings;
using ClosedXML.Excel;
using System.Diagnostics;

namespace Telvatec.Syretia.Logic.Exporter
{
    public class ExcelExporter : IExporter
    {
        /// <summary>
        /// Set by Ninject property injection; Export needs Logger, TableCreator and
        /// SettingsManager, while DialogService and Localization serve only the message shown when
        /// Excel can't be started.
        /// </summary>
        [Inject]
        public ILogging Logger { get; set; }

        [Inject]
        public TableCreator TableCreator { get; set; }

        [Inject]
        public ISettingsManager SettingsManager { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; }

        [Inject]
        public ILocalization Localization { get; set; }

        public void Export(InspectionPlanVersion inspectionPlanVersion, TargetParameter target, bool isCommandLineMode = false)
        {
            // Passes texts to TableCreator unchanged, so no character filtering happens at this
            // stage.
            string IdentityFilter(string s) => s;

            Logger.Debug("ExcelExporter::Export");

            var characteristics = TableCreator.GetTableCharacteristics(inspectionPlanVersion, target.LanguageCode, IdentityFilter, false, target.Filter);
            // A null table ends the export before any file or folder is touched.
            if (characteristics == null) return;

            CreateExcelTemplate(inspectionPlanVersion, characteristics, target);
        }

        public bool CanExport(string format)
        {
            // Matching ignores case, so "excel" and "Excel" are accepted as well.
            return string.Equals(format, "EXCEL", StringComparison.OrdinalIgnoreCase);
        }

        public bool CanExportAllInspectionPlanVersionsAtOnce => false;


        /// <summary>
        /// Keep original value for all other values
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private object Decorate(object o)
        {
            // A leading apostrophe makes Excel store a string as text instead of parsing it, so
            // "007" is written as "'007" and keeps its zeros; numbers and other values pass
            // through unchanged.
            return o switch
            {
                string a => $"'{o}",
                _ => o
            };
        }

        /// <summary>
        /// Sheet-level names of every worksheet are written first, then workbook-level names, so a
        /// value that both scopes set ends with the workbook-level one.
        /// </summary>
        private void WriteValues(
            Workbook workbook,
            InspectionPlanVersion inspectionPlanVersion,
            ICollection<TableExportCharacteristic> characteristics)
        {

            foreach (var s in workbook.Worksheets)
            {
                var worksheet = (Worksheet)s;
                foreach (Name namedRange in worksheet.Names)
                {
                    WriteValue(namedRange, inspectionPlanVersion, characteristics);
                }
            }

            foreach (Name namedRange in workbook.Names)
            {
                WriteValue(namedRange, inspectionPlanVersion, characteristics);
            }
        }

        private void WriteValue(
            Name namedRange,
            InspectionPlanVersion inspectionPlanVersion,
            ICollection<TableExportCharacteristic> characteristics)
        {
            var name = namedRange.Name;
            // Sheet-level names arrive as "Sheet!Name"; cutting after the last '!' turns
            // "Data!Diameter" into "Diameter" for the dictionary lookups.
            var index = name.LastIndexOf('!');
            if (index > -1 && index < name.Length) { name = name.Substring(index + 1); }

            if (ExportInfos.ExcelCharacteristicAttributes.TryGetValue(name, out var func))
            {
                Worksheet worksheet = null;
                // If RefersToRange can't be read, the exception is swallowed and this name gets no
                // list values.
                try { worksheet = namedRange.RefersToRange.Worksheet; }
                catch { }
                if (worksheet != null)
                {
                    // The full name, sheet prefix included, is used to find the anchor range on
                    // that sheet.
                    WriteValues(worksheet, namedRange.Name, func(characteristics).Select(Decorate).ToList());
                }
            }

            if (ExportInfos.ExcelTestPlanAttributes.TryGetValue(name, out var getPlanAttribute))
            {
                // One value is assigned to the whole referenced range, so every cell of a
                // multi-cell name receives it.
                namedRange.RefersToRange.Value = getPlanAttribute(inspectionPlanVersion);
            }

            // Plan attributes match by exact, case-sensitive key, and the first match wins; this
            // runs last, so it overwrites a value set above for the same name.
            var value = inspectionPlanVersion.Attributes.FirstOrDefault(a => a.Key.Equals(name));
            if (value != null)
            {
                namedRange.RefersToRange.Value = value.Value;
            }
        }


        private void WriteValues(
            Worksheet sheet,
            string name,
            ICollection<object> rows)
        {
            if (!rows.Any()) return;
            // Only the anchor's top-left cell is used, so a multi-cell named range still receives
            // a single column.
            var anchorRange = sheet.Range[name];

            if (anchorRange == null) return;

            // An N×1 array assigned to an N-row range writes all values in one COM call; with the
            // anchor at C5 and 3 rows, C5:C7 is filled.
            var values = new object[rows.Count, 1];
            var index = 0;
            foreach (var item in rows)
            {
                values[index++, 0] = item;
            }

            var from = sheet.Cells[anchorRange.Row, anchorRange.Column] as Range;
            var to = sheet.Cells[anchorRange.Row + rows.Count - 1, anchorRange.Column] as Range;

            sheet.Range[from, to].Value2 = values;

        }
        private void WriteValues(
            IXLWorksheet sheet,
            InspectionPlanVersion inspectionPlanVersion,
            ICollection<TableExportCharacteristic> characteristics)
        {
            // Values are written in three passes: characteristic lists, then test plan attributes,
            // then the plan's own attributes, so a later pass overwrites an earlier one on the
            // same cell; unlike the COM path, strings get no apostrophe prefix.
            foreach (var item in ExportInfos.ExcelCharacteristicAttributes)
            {
                WriteValues(sheet, item.Key, item.Value(characteristics).ToList());
            }

            foreach (var item in ExportInfos.ExcelTestPlanAttributes)
            {
                // When sheet.Cell yields null for a key, the ?. skips that key on this sheet.
                sheet.Cell(item.Key)?.SetValue(item.Value(inspectionPlanVersion));
            }

            foreach (var attr in inspectionPlanVersion.Attributes)
            {
                sheet.Cell(attr.Key)?.SetValue(attr.Value);
            }
        }
        private void WriteValues<T>(
            IXLWorksheet sheet,
            string name,
            ICollection<T> rows)
        {
            if (!rows.Any()) return;
            var cell = sheet.Cell(name);
            if (cell == null)
            {
                return;
            }

            foreach (var item in rows)
            {
                // Writes downward one row per item: three items starting at B2 fill B2, B3 and B4.
                cell.SetValue(item);
                cell = cell.CellBelow();
            }
        }

        private void CleanupEmptyPrintAreas(XLWorkbook xlWorkbook)
        {
            foreach (var worksheet in xlWorkbook.Worksheets)
            {
                // Each sheet's print areas are rebuilt from their string form, keeping only
                // non-null entries; this runs just before an xlsx or xlsm file is saved.
                var nonEmptyPrintAreas = worksheet.PageSetup.PrintAreas.Where(area => area != null).ToList();

                worksheet.PageSetup.PrintAreas.Clear();
                foreach (var area in nonEmptyPrintAreas)
                {
                    worksheet.PageSetup.PrintAreas.Add(area.ToString());
                }
            }
        }

        private void CreateExcelTemplate(InspectionPlanVersion inspectionPlanVersion, ICollection<TableExportCharacteristic> characteristics, TargetParameter target)
        {
            Logger.Debug("ExcelExporter::CreateExcelTemplate");

            // Without a template path there is nothing to fill, so no file is written or deleted.
            if (string.IsNullOrWhiteSpace(target?.TemplatePath)) return;

            var targetDirectory = Path.GetDirectoryName(target.Path);
            if (!string.IsNullOrWhiteSpace(targetDirectory))
                Directory.CreateDirectory(targetDirectory);

            // An existing file is deleted before writing, so a failed export leaves no old file
            // behind at the path.
            if (File.Exists(target.Path))
            {
                Logger.Info($"Delete existing file {target.Path} before export");
                File.Delete(target.Path);
            }

            // "out/Plan.XLSX" gives ".xlsx"; a null or empty path gives null, which ends in the
            // unknown-extension branch with ClosedXML and leaves Excel open on the COM path.
            var extension = target.Path.IsNullOrEmpty() ? null : Path.GetExtension(target.Path).ToLowerInvariant();

            if (!(bool)SettingsManager.Settings.UseExcelForTableExport)
            {
                Logger.Info($"Export to {target.Path} via ClosedXml");
                using (var xlWorkbook = XLWorkbook.OpenFromTemplate(target.TemplatePath))
                {

                    foreach (var worksheet in xlWorkbook.Worksheets)
                    {
                        WriteValues(worksheet, inspectionPlanVersion, characteristics);
                    }
                    if (string.Equals(extension, ".xlsm", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        CleanupEmptyPrintAreas(xlWorkbook);
                        xlWorkbook.SaveAs(target.Path);
                    }
                    else if (string.Equals(extension, ".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        // Exactly one sheet must have TabActive, because Single throws on zero or
                        // several.
                        var activeSheet = xlWorkbook.Worksheets.Single(s => s.TabActive);
                        var lastCellAddress = activeSheet.RangeUsed().LastCell().Address;
                        // Rows and columns always start at 1, so a used range C3:E10 yields 10
                        // lines of 5 fields, the leading ones empty; a field containing ';' is
                        // wrapped in quotes, e.g. "a;b" becomes "\"a;b\"".
                        var lines = activeSheet.Rows(1, lastCellAddress.RowNumber).Select(r => string.Join(";", r.Cells(1, lastCellAddress.ColumnNumber).Select(cell =>
                        {
                            var id = cell.GetValue<string>();
                            if (id.Contains(";"))
                            {
                                return $"\"{id}\"";
                            }

                            return id;
                        })));
                        System.IO.File.WriteAllLines(target.Path, lines);
                    }
                    else
                    {
                        Logger.Error($"Excel export failed. Extension {extension} is unknown");
                    }
                }
                // Returning here keeps the ClosedXML path from also starting Excel.
                return;
            }

            Logger.Info($"Export to {target.Path} via Excel");

            Application xlApp;

            try
            {
                // Fake read from CLSID to avoid Build errors because Microsoft.Excel is missing
                Type xlAppType = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
                // Excel stays hidden and its alerts are off, so SaveAs over a file raises no
                // prompt; if Excel can't be created, the catch below logs, shows a localized error
                // and writes nothing.
                xlApp = (Application)Activator.CreateInstance(xlAppType);
                xlApp.Visible = false;
                xlApp.DisplayAlerts = false;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                var title = Localization.GetLocalizedStringFromResource("UIResources", "Error");
                var message = Localization.GetLocalizedStringFromResource("UIResources", "ErrorExcelNotWorking");

                DialogService.ShowNotification(message, title, MessageBoxButtonEnum.Ok, System.Windows.MessageBoxImage.Hand);
                return;
            }

            Logger.Debug($"ExcelExporter::CreateExcelTemplate: Open Workbook {target.TemplatePath}");
            // Type.Missing leaves every optional Open parameter at its default; the result reaches
            // the target only through the SaveAs call below.
            Workbook xlComWorkbook = xlApp.Workbooks.Open(target.TemplatePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            WriteValues(xlComWorkbook, inspectionPlanVersion, characteristics);

            try
            {
                Logger.Info($"Calling macro InfraConvertDataTransferComplete({characteristics.Count})");
                // The macro receives the characteristic count; if it is missing or fails, the
                // error is only logged and the save still goes ahead.
                xlApp.Run("InfraConvertDataTransferComplete", characteristics.Count, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing,Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            catch (Exception e)
            {
                Logger.Info(e, "Macro InfraConvertDataTransferComplete failed");
            }

            if (string.IsNullOrWhiteSpace(target.Path))
            {
                Logger.Info("Leave excel open because filename is empty");
                //Opens excel
                xlApp.Visible = true;
                return;
            }

            // The extension was lowercased above, so the exact matches in FileFormatFromExtension
            // apply; ".txt" falls back to the xlsx format.
            var fileFormat = FileFormatFromExtension(extension);
            xlComWorkbook.SaveAs(target.Path, fileFormat, Missing.Value, Missing.Value, Missing.Value, Missing.Value, XlSaveAsAccessMode.xlNoChange, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            xlComWorkbook.Close(Missing.Value, Missing.Value, Missing.Value);

            xlApp.Quit();

            if (fileFormat == XlFileFormat.xlUnicodeText)
            {
                Logger.Debug("ExcelExporter::CreateExcelTemplate: Postprocessing for unicode csv export via excel");
                var output = File.ReadAllText(target.Path, System.Text.Encoding.Unicode);
                output = output.Replace('\t', ';');
                output = output.Replace("\"", "");
                File.WriteAllText(target.Path, output, System.Text.Encoding.UTF8);
            }

            Logger.Debug("ExcelExporter::CreateExcelTemplate: Done");
        }

        private XlFileFormat FileFormatFromExtension(string extension)
        {
            // ".xls" maps to the Excel 97-2003 format and ".csv" to Unicode text, which the caller
            // post-processes; null and any other extension fall back to xlsx.
            return extension switch
            {
                ".xls" => XlFileFormat.xlExcel8,
                ".xlsm" => XlFileFormat.xlOpenXMLWorkbookMacroEnabled,
                ".xlsx" => XlFileFormat.xlOpenXMLWorkbook,
                ".csv" => XlFileFormat.xlUnicodeText,
                _ => XlFileFormat.xlOpenXMLWorkbook,
            };
        }
    }
}
