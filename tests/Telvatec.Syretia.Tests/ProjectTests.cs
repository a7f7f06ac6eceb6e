/*
 * Round-trip tests of the project lifecycle. Each test builds a fresh ProgramUnderTest, drives
 * IProjectLogic through create, save, close and open, and checks what comes back from the reopened
 * file. Beyond plain saving they cover templates, which keep master data but drop characteristics
 * and drawings, and numbered backups capped by the ProjectBackupCount setting. They also cover
 * migrating an empty file to the full EF Core model and the error for a missing file.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Ui.ViewModels;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void NewProjectIsSavedClosedAndOpenedAgain()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            // NewProject asserts that Create succeeded and returns the active project, so
            // ActiveProject below is this same project.
            var created = program.NewProject();
            // A characteristic needs a class and a special category of its project, so the first
            // ones the new project brings are used.
            program.Get<ICharacteristicLogic>().Add(created.InspectionPlanVersions.Single(), new Characteristic
            {
                NominalValue = "12", ClassId = created.CharacteristicClasses.First().Id, SpecialCategoryId = created.SpecialCategories.First().Id
            });
            var file = program.PathOf("Pump.icpx");
            projects.Save(projects.ActiveProject, file);
            // Closing before Open makes the assertions read from the saved file rather than from
            // the project still held in memory.
            projects.Close();

            var project = projects.Open(file);

            Assert.Equal("Pump", project.Title);
            // A new project has exactly one plan version, and the test expects it to carry version
            // A.
            Assert.Equal("A", Assert.Single(project.InspectionPlanVersions).Version);
            Assert.Equal("12", Assert.Single(program.Get<ICharacteristicLogic>().Get(project)).NominalValue);
        }

        [Fact]
        public void TemplateKeepsTheMasterDataAndOpensAsANewProjectWithoutDrawings()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            var created = program.NewProject();
            var drawing = program.AddDrawing(created.InspectionPlanVersions.Single());
            // Analyzing a dimension text puts a characteristic on the drawing, so the template has
            // a characteristic and a document to leave out.
            program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            // The count is taken before saving, so the template can be checked to carry the same
            // number of stamp templates.
            var templates = program.Get<IStampTemplateLogic>().Get(created.Id).Count;

            projects.SaveAsTemplate(created, program.PathOf("Pump.icpt"));
            projects.Close();
            // The project opened from the .icpt file is compared with the original by counts of
            // classes, categories and tags.
            var project = projects.Open(program.PathOf("Pump.icpt"));

            Assert.Empty(program.Get<ICharacteristicLogic>().Get(project));
            Assert.Empty(program.Get<IDocumentVersionLogic>().Get(project));
            Assert.Equal((created.CharacteristicClasses.Count, created.SpecialCategories.Count, created.CharacteristicTags.Count),
                (project.CharacteristicClasses.Count, project.SpecialCategories.Count, project.CharacteristicTags.Count));
            Assert.Equal(templates, program.Get<IStampTemplateLogic>().Get(project.Id).Count);
        }

        [Fact]
        public void BackupsAreNumberedBesideTheWorkingCopyUpToTheirCountAndFoundForRecovery()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            program.NewProject();
            // With a cap of 2, the third backup below must not leave a third file behind.
            program.Get<ISettingsManager>().Settings.ProjectBackupCount.Value = 2;
            // Backups go into the folder of the database loader's working copy, not beside a saved
            // project file.
            var folder = Path.GetDirectoryName(program.Get<IDatabaseLoader>().TempFilePath);

            projects.CreateBackup("Part");
            projects.CreateBackup("Part");
            // Numbering starts at 000 with three digits, so the first call writes
            // Part_backup000.icpx and the second writes Part_backup001.icpx.
            Assert.True(File.Exists(Path.Combine(folder, "Part_backup000.icpx")) && File.Exists(Path.Combine(folder, "Part_backup001.icpx")));
            projects.CreateBackup("Part");

            // Backup is built from the folder alone and is expected to find the project name Part
            // and two versions after three calls with a cap of 2.
            var backup = new Backup(folder);
            Assert.Equal("Part", backup.ProjectName);
            Assert.Equal(2, backup.Versions.Count);
        }

        [Fact]
        public void EmptyFileMigratesToEveryTableAndColumnOfTheModel()
        {
            using var program = new ProgramUnderTest();
            var file = program.PathOf("Empty.icpx");
            // A zero-byte file makes loading build the whole schema from nothing.
            File.WriteAllBytes(file, new byte[0]);

            program.Get<IDatabaseLoader>().LoadDatabase(file);

            program.Get<DatabaseContextProxy>().ExecuteDbOperation(context =>
            {
                // No pending migrations means every migration has been applied to the file.
                Assert.Empty(context.Database.GetPendingMigrations());
                foreach (var entity in context.Model.GetEntityTypes())
                {
                    // Brackets, since SQLite reads an unknown double-quoted name as a string.
                    var columns = string.Join(", ", entity.GetProperties().Select(p => $"[{p.GetColumnName()}]"));
                    // LIMIT 0 returns no rows but still makes SQLite resolve each table and
                    // column, so any that is missing throws and fails the test.
                    context.Database.ExecuteSqlRaw($"SELECT {columns} FROM \"{entity.GetTableName()}\" LIMIT 0");
                }
            });
        }

        [Fact]
        public void OpeningAMissingFileFails()
        {
            using var program = new ProgramUnderTest();

            // A path with no file behind it must throw ArgumentException; another exception type
            // or a successful open fails the test.
            Assert.Throws<ArgumentException>(() => program.Get<IProjectLogic>().Open(program.PathOf("Missing.icpx")));
        }
    }
}
