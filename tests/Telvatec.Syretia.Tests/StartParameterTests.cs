/*
 * Tests of the batch run driven by a JSON parameter file. The full run saves a project and writes
 * a parameter file with files to add, tag changes, characteristic tags, a default tag and an
 * export target. It then calls PreWorkParameter, WorkParameter, the target export and Save in that
 * order before reopening the project to check each effect. A second test feeds single parameters
 * through ISettingsManager.StartParameter to see which faults stop the run, and a third checks
 * that the licence checker refuses.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataAnalyzer;
using Telvatec.Syretia.Logic.Exporter.Contract;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;
using Telvatec.Syretia.Logic.StartParameterProcessor.Contract;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class StartParameterTests
    {
        /// <summary>
        /// These tests expect a tag with this id to exist in a new project: updating it works, and
        /// adding it again throws.
        /// </summary>
        private static readonly Guid Critical = new Guid("8E2F4A61-3B7C-4D19-A5E8-2F6C1B9D7A34");

        /// <summary>
        /// The batch run as EntryPoint takes it after its licence check: PreWorkParameter with the saved
        /// project and the parameter file, WorkParameter, the export of its targets, Save.
        /// </summary>
        [Fact]
        public void BatchRunAddsADrawingChangesTheTagsTagsTheCharacteristicsExportsAndSaves()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            var tags = program.Get<ICharacteristicTagLogic>();
            var project = program.NewProject();
            // No Id is set here, so the Remove entry below uses the Id the tag holds after Add.
            var spare = new CharacteristicTag { FriendlyName = "Spare" };
            tags.Add(spare, project, true);
            var drawing = program.AddDrawing(project.InspectionPlanVersions.Single());
            var named = program.Get<IDataAnalyzer>().Analyze("Ø12±0.1", new Point3D(10, 10, 0), drawing, null);
            var other = program.Get<IDataAnalyzer>().Analyze("25", new Point3D(20, 10, 0), drawing, null);
            // The project is saved and closed because PreWorkParameter is given only its file
            // path.
            projects.Save(project, program.PathOf("Pump.icpx"));
            projects.Close();
            File.WriteAllBytes(program.PathOf("Photo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            var checkedTag = Guid.NewGuid();
            // Serializing anonymous objects produces the property names the processor reads; the
            // Update entry for Critical sets Priority to 5, which is checked after reopening.
            File.WriteAllText(program.PathOf("parameter.json"), JsonConvert.SerializeObject(new
            {
                Files = new[] { new { Action = "Create", Path = program.PathOf("Photo.png") } },
                CharacteristicTags = new object[]
                {
                    new { Action = "Add", CharacteristicTag = new { Id = checkedTag, FriendlyName = "Checked", LocalizedProperties = new[] { new { LanguageCode = "en", Name = "Checked" } } } },
                    new { Action = "Update", CharacteristicTag = new { Id = Critical, FriendlyName = "Critical", Priority = 5 } },
                    new { Action = "Remove", CharacteristicTag = new { Id = spare.Id, FriendlyName = "Spare" } }
                },
                Characteristics = new[] { new { Action = "Update", CharacteristicId = named.Id, CharacteristicTags = new[] { checkedTag } } },
                DefaultCharacteristicTag = Critical,
                Targets = new[] { new { Format = "JSONV1", Path = program.PathOf("Pump.json") } }
            }));

            var processor = program.Get<IStartParameterProcessor>();
            // PreWorkParameter takes the project file and the parameter file, and WorkParameter
            // then applies the parameters and returns them, including the plan version to export.
            processor.PreWorkParameter(program.PathOf("Pump.icpx"), program.PathOf("parameter.json"));
            var parameter = processor.WorkParameter();
            // With ?. the export receives null whenever the parameter holds no plan version.
            program.Get<ITargetExporter>().Export(projects.GetActive(), parameter.InspectionPlanVersion?.InspectionPlanVersionEntity, true, false);
            // processor.Save writes the project back to Pump.icpx, which the reopening below
            // reads.
            processor.Save();
            projects.Close();
            project = projects.Open(program.PathOf("Pump.icpx"));

            // Both characteristics must be exported; the values are sorted so the order in the
            // file does not matter.
            Assert.Equal(new[] { "12", "25" }, JObject.Parse(File.ReadAllText(program.PathOf("Pump.json")))["Characteristics"].Select(c => (string)c["NominalValue"]).OrderBy(v => v));
            var characteristics = program.Get<ICharacteristicLogic>();
            // The file named in Files is added as a document after the existing drawing.
            Assert.Equal(new[] { "Part.dxf", "Photo.png" }, program.Get<IDocumentVersionLogic>().Get(project).Select(d => d.Title));
            // Spare is gone, Checked comes with priority 0, and Critical has the updated priority
            // of 5.
            Assert.Equal(new[] { ("Checked", 0), ("Critical", 5) }, tags.Get(project).Select(t => (t.FriendlyName, t.Priority)).OrderBy(t => t.FriendlyName));
            Assert.Equal(checkedTag, characteristics.Get(named.Id).TaggedCharacteristics.Single().CharacteristicTagId);
            // The characteristic not named in the file receives the DefaultCharacteristicTag.
            Assert.Equal(Critical, characteristics.Get(other.Id).TaggedCharacteristics.Single().CharacteristicTagId);
        }

        [Fact]
        public void MissingFilesAndTagsStopTheRunWhileAMissingCharacteristicIsPassedOver()
        {
            using var program = new ProgramUnderTest();
            var project = program.NewProject();
            void Work(object parameter)
            {
                // The anonymous object goes through JSON into StartParameter, the same shape a
                // parameter file has, and WorkParameter then runs on it without PreWorkParameter.
                program.Get<ISettingsManager>().StartParameter = JsonConvert.DeserializeObject<StartParameter>(JsonConvert.SerializeObject(parameter));
                program.Get<IStartParameterProcessor>().WorkParameter();
            }

            // A file to create that does not exist throws ArgumentException, and no document may
            // be added.
            Assert.Throws<ArgumentException>(() => Work(new { Files = new[] { new { Action = "Create", Path = program.PathOf("Missing.png") } } }));
            Assert.Empty(program.Get<IDocumentVersionLogic>().Get(project));
            // Both updating an unknown tag and adding an id that already exists must throw;
            // Assert.Throws demands exactly Exception, not a subtype.
            Assert.Throws<Exception>(() => Work(new { CharacteristicTags = new[] { new { Action = "Update", CharacteristicTag = new { Id = Guid.NewGuid(), FriendlyName = "Unknown" } } } }));
            Assert.Throws<Exception>(() => Work(new { CharacteristicTags = new[] { new { Action = "Add", CharacteristicTag = new { Id = Critical, FriendlyName = "Critical" } } } }));
            // A characteristic id that matches nothing is skipped, so this call must finish
            // without throwing.
            Work(new { Characteristics = new[] { new { Action = "Update", CharacteristicId = Guid.NewGuid(), CharacteristicTags = new[] { Critical } } } });
        }

        [Fact]
        public async System.Threading.Tasks.Task LicenceServerRefusesSoTheGateHolds()
        {
            using var program = new ProgramUnderTest();

            // UseLicenseAsync must return false here instead of throwing.
            Assert.False(await program.Get<ILicenseChecker>().UseLicenseAsync());
        }
    }
}
