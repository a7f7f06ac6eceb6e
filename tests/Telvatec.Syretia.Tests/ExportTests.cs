/*
 * Tests ITargetExporter through the start parameter. The Export helper puts the targets into
 * ISettingsManager.StartParameter and calls Export on the project, and each fact then reads the
 * written files back with File, ClosedXML or Json.NET. Most projects come from
 * ProjectWithDiameter, which stamps Ø12±0.1 on one drawing, so the outputs are checked for nominal
 * 12 and tolerances 0.1 and -0.1. The facts cover each named format, export on save, targets that
 * fail, DFD per drawing or combined, JSON limited to one plan version, and a project with an empty
 * classes file and no CAD references.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class ExportTests
    {
        [Fact]
        public void EachTargetFormatWritesTheCharacteristics()
        {
            using var program = new ProgramUnderTest();
            var project = ProjectWithDiameter(program);
            var template = program.PathOf("Template.xlsx");
            // A minimal template: a workbook whose only named range, NominalValue at Plan!B2, is
            // where the Excel export is expected to put the nominal value.
            using (var workbook = new XLWorkbook())
            {
                workbook.AddWorksheet("Plan").Cell("B2").AddToNamed("NominalValue", XLScope.Workbook);
                workbook.SaveAs(template);
            }

            program.Get<ISettingsManager>().Settings.UseExcelForTableExport.Value = false;
            // All five targets go through one call. Format names are written as shown: DFD here
            // and Dfd in the DFD fact.
            Export(program, project,
                new TargetParameter { Format = "CSV", Path = program.PathOf("out/plan.csv") },
                new TargetParameter { Format = "Excel", Path = program.PathOf("out/plan.xlsx"), TemplatePath = template },
                new TargetParameter { Format = "JSONV1", Path = program.PathOf("out/plan1.json") },
                new TargetParameter { Format = "JSONV2", Path = program.PathOf("out/plan2.json") },
                new TargetParameter { Format = "DFD", Path = program.PathOf("out/plan.dfd"), ExportHint = ExportHints.SingleInspectionPlanVersionCombinedFile });

            // The first line is skipped, and the first characteristic's line holds 12;0.1;-0.1, so
            // the upper tolerance is written without its plus sign.
            Assert.Contains(";12;0.1;-0.1;", File.ReadAllLines(program.PathOf("out/plan.csv"))[1]);
            // JSONV1 holds a flat Characteristics array at the top level.
            Assert.Equal("12", (string)Json(program, "out/plan1.json")["Characteristics"].Single()["NominalValue"]);
            // JSONV2 nests the same data under Project, InspectionPlanVersions, Documents and
            // Characteristics.
            var document = Json(program, "out/plan2.json")["Project"]["InspectionPlanVersions"].Single()["Documents"].Single();
            Assert.Equal("12", (string)document["Characteristics"].Single()["NominalValue"]);
            var dfd = File.ReadAllLines(program.PathOf("out/plan.dfd"));
            // Each DFD line is a key, /1 for the first characteristic, and a value: K2101 holds
            // the nominal, K2112 the upper tolerance and K2113 the lower tolerance.
            Assert.Contains("K2101/1 12", dfd);
            Assert.Equal(new[] { "K2112/1 0.1", "K2113/1 -0.1" }, dfd.Where(l => l.StartsWith("K2112") || l.StartsWith("K2113")));
            // Mono's System.IO.Packaging cannot copy a package, so ClosedXML cannot open a template there.
            if (Type.GetType("Mono.Runtime") == null)
            {
                using var workbook = new XLWorkbook(program.PathOf("out/plan.xlsx"));
                Assert.Equal("12", workbook.Worksheet("Plan").Cell("B2").GetString());
            }
        }

        [Fact]
        public void ExportOnSaveWritesIntoTheProjectFolder()
        {
            using var program = new ProgramUnderTest();
            var project = ProjectWithDiameter(program);
            var settings = program.Get<ISettingsManager>();
            settings.Settings.ExportStampsOnSave.Value = true;
            // ProjectPath names a folder that does not exist yet, so the assertion below shows
            // that the export creates it.
            settings.ProjectPath = program.PathOf("Saved");

            // No targets are set in the start parameter. The export on save comes from
            // ExportStampsOnSave alone.
            program.Get<ITargetExporter>().Export(project, null);

            // The stand-in kernel draws no image; the folder and the stamp path are what the export leaves.
            Assert.True(Directory.Exists(program.PathOf("Saved")));
            // LastStampPath is set to the project folder.
            Assert.Equal(program.PathOf("Saved"), settings.LastStampPath.Value);
        }

        [Fact]
        public void TargetsThatCannotBeWrittenAreSkippedAndTheRestIsExported()
        {
            using var program = new ProgramUnderTest();
            var project = ProjectWithDiameter(program);
            program.Get<ISettingsManager>().Settings.UseExcelForTableExport.Value = false;
            // A file already sits at the Excel target path, holding text that is not a workbook.
            File.WriteAllText(program.PathOf("old.xlsx"), "old");

            // XYZ is not a known format, and the Excel template does not exist. CSV comes last, to
            // show that the failures before it do not stop the remaining targets.
            Export(program, project,
                new TargetParameter { Format = "XYZ", Path = program.PathOf("plan.xyz") },
                new TargetParameter { Format = "Excel", Path = program.PathOf("old.xlsx"), TemplatePath = program.PathOf("missing.xlsx") },
                new TargetParameter { Format = "CSV", Path = program.PathOf("plan.csv") });

            Assert.False(File.Exists(program.PathOf("plan.xyz")));
            // The old file is gone after the failed Excel target, so its destination was removed.
            Assert.False(File.Exists(program.PathOf("old.xlsx")));
            Assert.True(File.Exists(program.PathOf("plan.csv")));
        }

        [Fact]
        public void DfdExportWritesAFilePerDrawingOrAllDrawingsInOneWithEveryCharacteristicType()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            var planVersion = project.InspectionPlanVersions.Single();
            var analyzer = program.Get<IDataAnalyzer>();
            // Drawing A gets one characteristic. Drawing B gets one characteristic for each value
            // of CharacteristicTypesEnum.
            analyzer.Analyze("Ø12±0.1", new Point3D(10, 10, 0), program.AddDrawing(planVersion, "A.png"), null);
            var second = program.AddDrawing(planVersion, "B.png");
            var types = (CharacteristicTypesEnum[])Enum.GetValues(typeof(CharacteristicTypesEnum));
            // Nominals 20, 21 and so on, placed at x = 0, 10 and so on. Index i in ids matches
            // index i in types.
            var ids = types.Select((t, i) => analyzer.Analyze($"{20 + i}", new Point3D(10 * i, 20, 0), second, null).Id).ToList();
            // Each characteristic's type is written directly into the database, found by its
            // position in ids.
            program.Get<DatabaseContextProxy>().ExecuteDbOperation(c =>
            {
                foreach (var characteristic in c.Characteristics.Where(ch => ids.Contains(ch.Id)))
                {
                    characteristic.CharacteristicType = types[ids.IndexOf(characteristic.Id)];
                }

                c.SaveChanges();
            });

            // CombinedDrawings with a folder path gives one file per drawing, named after the
            // drawing (A.dfd and B.dfd). AllDocumentsOnOnePage writes the single file all.dfd.
            Export(program, project,
                new TargetParameter { Format = "Dfd", ExportHint = ExportHints.CombinedDrawings, Path = program.PathOf("dfd") },
                new TargetParameter { Format = "Dfd", ExportHint = ExportHints.AllDocumentsOnOnePage, Path = program.PathOf("all.dfd") });

            // K0100 holds the number of characteristics: 1 for A, one per type for B, and that
            // number plus one for the combined file.
            Assert.Equal("K0100 1", File.ReadLines(program.PathOf("dfd/A.dfd")).First());
            var lines = File.ReadAllLines(program.PathOf("dfd/B.dfd"));
            Assert.Equal("K0100 " + types.Length, lines[0]);
            // K2004 is 1 only for Attributive and 0 for every other type. Both sides are sorted,
            // so the order of characteristics in the file is not checked.
            Assert.Equal(types.Select(t => t == CharacteristicTypesEnum.Attributive ? "1" : "0").OrderBy(k => k),
                lines.Where(l => l.StartsWith("K2004")).Select(l => l.Split(' ')[1]).OrderBy(k => k));
            Assert.Equal("K0100 " + (types.Length + 1), File.ReadLines(program.PathOf("all.dfd")).First());
        }

        [Fact]
        public void JsonExportOfAPlanVersionLeavesOutTheCharacteristicsOfTheOthers()
        {
            using var program = new ProgramUnderTest();
            var project = ProjectWithDiameter(program);
            // A second plan version, whose single characteristic has nominal 25. The JSON must
            // hold only that characteristic and none of the first version's 12.
            var latest = new InspectionPlanVersion { Title = "Series", Version = "B" };
            program.Get<IInspectionPlanVersionLogic>().Add(latest, project);
            program.Get<IDataAnalyzer>().Analyze("25", new Point3D(10, 10, 0), program.AddDrawing(latest), null);

            Export(program, project, new TargetParameter { Format = "JSONV1", Path = program.PathOf("plan.json") });

            Assert.Equal("25", (string)Json(program, "plan.json")["Characteristics"].Single()["NominalValue"]);
        }

        [Fact]
        public void ACharacteristicWithoutRequirementTemplateOrDrawingReferenceIsAskedAboutAndExported()
        {
            using var program = new ProgramUnderTest();
            var project = ProjectWithDiameter(program);
            var settings = program.Get<ISettingsManager>();
            settings.Settings.UseExcelForTableExport.Value = false;
            // The characteristic classes file is an empty JSON array.
            File.WriteAllText(program.PathOf("classes.json"), "[]");
            settings.CharacteristicClassesPath = program.PathOf("classes.json");
            program.Get<DatabaseContextProxy>().ExecuteDbOperation(c =>
            {
                // Every CAD reference row is deleted before the export.
                c.ReferencedCadCharacteristics.RemoveRange(c.ReferencedCadCharacteristics);
                c.SaveChanges();
            });

            Export(program, project, new TargetParameter { Format = "CSV", Path = program.PathOf("plan.csv") });

            // The CSV line is the same as in the full case, so the characteristic is still
            // exported.
            Assert.Contains(";12;0.1;-0.1;", File.ReadAllLines(program.PathOf("plan.csv"))[1]);
        }

        /// <summary>
        /// Creates a project and stamps Ø12±0.1 at (10, 10) on a new drawing in its single plan
        /// version.
        /// </summary>
        private static Project ProjectWithDiameter(ProgramUnderTest program)
        {
            var project = program.NewProject();
            var drawing = program.AddDrawing(project.InspectionPlanVersions.Single());
            program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            return project;
        }

        /// <summary>
        /// Targets reach the exporter only through StartParameter. The second argument to Export is
        /// null in every call here.
        /// </summary>
        private static void Export(ProgramUnderTest program, Project project, params TargetParameter[] targets)
        {
            program.Get<ISettingsManager>().StartParameter = new StartParameter { Targets = targets.ToList() };
            program.Get<ITargetExporter>().Export(project, null);
        }

        /// <summary>
        /// Reads a file in the test folder and parses its root as a JSON object.
        /// </summary>
        private static JObject Json(ProgramUnderTest program, string fileName) => JObject.Parse(File.ReadAllText(program.PathOf(fileName)));
    }
}
