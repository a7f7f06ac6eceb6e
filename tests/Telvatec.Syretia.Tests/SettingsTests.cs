/*
 * Tests of settings kept both outside and inside a project file. Settings.json and
 * JsonData/UiAccess.json live in the ProgramUnderTest folder, so a second SettingsManager built
 * over the same folder reads what the first one saved. A broken file shows the fall-back to
 * defaults. Project settings such as tags, category priority and the length column must survive
 * save, close and open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.ToleranceTableService.Contract;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ChangedSettingIsSavedAndReadBackByANewSettingsManager()
        {
            using var program = new ProgramUnderTest();
            var settings = program.Get<ISettingsManager>();
            settings.Settings.DfdFileExtension.Value = "dfq";

            settings.Save();

            // A SettingsManager made directly over the same folder is a fresh reader, so the value
            // can only come from the file that Save wrote.
            Assert.Equal("dfq", new SettingsManager(program.Get<ILogging>(), program.Folder).Settings.DfdFileExtension.Value);
        }

        [Fact]
        public void UnreadableSettingsFileLeavesTheDefaults()
        {
            using var program = new ProgramUnderTest();
            // The JSON breaks off after the key, and the manager is expected to keep its default
            // of dfd instead of failing.
            File.WriteAllText(program.PathOf("Settings.json"), "{ \"DfdFileExtension\": ");

            Assert.Equal("dfd", new SettingsManager(program.Get<ILogging>(), program.Folder).Settings.DfdFileExtension.Value);
        }

        [Fact]
        public void UiAccessFileDeniesTheElementsItNamesAndGrantsTheRest()
        {
            using var program = new ProgramUnderTest();
            // The file is written before IUiAccessLogic is taken from the kernel; an element the
            // file does not name is expected to be granted.
            File.WriteAllText(program.PathOf("JsonData/UiAccess.json"), "[{\"AffectedElementName\":\"MainToolBar.Save\",\"AccessStatus\":\"Denied\"}]");

            var access = program.Get<IUiAccessLogic>();

            Assert.Equal(AccessStatus.Denied, access.GetVisualStatusFor("MainToolBar.Save"));
            Assert.Equal(AccessStatus.AccessGranted, access.GetVisualStatusFor("MainToolBar.Open"));
        }

        [Fact]
        public void ProjectSettingsAreSavedWithTheProject()
        {
            using var program = new ProgramUnderTest();
            var projects = program.Get<IProjectLogic>();
            var project = program.NewProject();
            var tag = new CharacteristicTag { Id = Guid.NewGuid(), FriendlyName = "Safety", LocalizedProperties = new List<LocalizedCharacteristicTag>() };
            program.Get<ICharacteristicTagLogic>().Add(tag, project, true);
            var categories = program.Get<ISpecialCategoryLogic>().GetList(project.Id);
            var category = categories.First();
            category.Priority = 7;
            // The whole list is passed to Update, with the changed category inside it.
            program.Get<ISpecialCategoryLogic>().Update(categories);
            // Taking the last column name that differs from the current one makes sure the saved
            // value is a real change.
            var column = program.Get<IToleranceTableService>().GetColumnNames(project.LengthTable.Value).Last(c => c != project.LengthColumn);
            project.LengthColumn = column;
            // Update stores the new column on the project before Save writes the file.
            projects.Update(project);

            projects.Save(project, program.PathOf("Pump.icpx"));
            projects.Close();
            project = projects.Open(program.PathOf("Pump.icpx"));

            Assert.Contains(program.Get<ICharacteristicTagLogic>().Get(project), t => t.Id == tag.Id && t.FriendlyName == "Safety");
            Assert.Contains(program.Get<ISpecialCategoryLogic>().GetList(project.Id), c => c.Id == category.Id && c.Priority == 7);
            Assert.Equal(column, project.LengthColumn);
        }
    }
}
