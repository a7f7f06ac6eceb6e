using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ninject;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Infrastructure;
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
            using var program = Start();
            var settings = program.Get<ISettingsManager>();
            settings.Settings.DfdFileExtension.Value = "dfq";

            settings.Save();

            Assert.Equal("dfq", new SettingsManager(program.Get<ILogging>(), program.Folder).Settings.DfdFileExtension.Value);
        }

        [Fact]
        public void UnreadableSettingsFileLeavesTheDefaults()
        {
            using var program = Start();
            File.WriteAllText(program.PathOf("Settings.json"), "{ \"DfdFileExtension\": ");

            Assert.Equal("dfd", new SettingsManager(program.Get<ILogging>(), program.Folder).Settings.DfdFileExtension.Value);
        }

        [Fact]
        public void ProjectSettingsAreSavedWithTheProject()
        {
            using var program = Start();
            var projects = program.Get<IProjectLogic>();
            var project = program.NewProject();
            var tag = new CharacteristicTag { Id = Guid.NewGuid(), FriendlyName = "Safety", LocalizedProperties = new List<LocalizedCharacteristicTag>() };
            program.Get<ICharacteristicTagLogic>().Add(tag, project, true);
            var categories = program.Get<ISpecialCategoryLogic>().GetList(project.Id);
            var category = categories.First();
            category.Priority = 7;
            program.Get<ISpecialCategoryLogic>().Update(categories);
            var column = program.Get<IToleranceTableService>().GetColumnNames(project.LengthTable.Value).Last(c => c != project.LengthColumn);
            project.LengthColumn = column;
            projects.Update(project);

            projects.Save(project, program.PathOf("Pump.icpx"));
            projects.Close();
            project = projects.Open(program.PathOf("Pump.icpx"));

            Assert.Contains(program.Get<ICharacteristicTagLogic>().Get(project), t => t.Id == tag.Id && t.FriendlyName == "Safety");
            Assert.Contains(program.Get<ISpecialCategoryLogic>().GetList(project.Id), c => c.Id == category.Id && c.Priority == 7);
            Assert.Equal(column, project.LengthColumn);
        }

        /// <summary>
        /// The program under test, with IocKernel (which the program's own classes read) on its kernel.
        /// </summary>
        private static ProgramUnderTest Start()
        {
            var program = new ProgramUnderTest();
            typeof(IocKernel).GetField("_kernel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, program.Get<IKernel>());
            return program;
        }
    }
}
