// Test helper: the program's own Ninject modules, joined as EntryPoint joins them, with the
// real SettingsManager over a temporary configuration folder that holds the shipped JsonData/ and ToleranceTables/,
// the stand-in CAD kernel, and the user's dialog answers.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.EntityFrameworkCore.Migrations;
using Ninject;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Infrastructure.DiMappings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public sealed class ProgramUnderTest : IDisposable
    {
        public ProgramUnderTest()
        {
            Folder = Path.Combine(Path.GetTempPath(), "Telvatec.Syretia.Tests", Guid.NewGuid().ToString("N"));
            foreach (var data in new[] { "JsonData", "ToleranceTables" })
            {
                Directory.CreateDirectory(Path.Combine(Folder, data));
                foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, data)))
                {
                    File.Copy(file, Path.Combine(Folder, data, Path.GetFileName(file)));
                }
            }

            Kernel = new StandardKernel(Mappings.Mapping);
            Kernel.Rebind<ISettingsManager>().To<SettingsManager>().InSingletonScope().WithConstructorArgument("configDirOverride", Folder);
            Kernel.Rebind<IDialogService>().ToConstant(Dialogs);
            Kernel.Get<ISettingsManager>().Settings.ToleranceTablePath.Value = Path.Combine(Folder, "ToleranceTables");
            if (Type.GetType("Mono.Runtime") != null)
            {
                Kernel.Get<DatabaseContextOptions>().ReplaceService<IMigrationsAssembly, MonoMigrationsAssembly>();
            }
        }

        public IKernel Kernel { get; }

        public string Folder { get; }

        public DialogAnswers Dialogs { get; } = new DialogAnswers();

        public T Get<T>() => Kernel.Get<T>();

        public string PathOf(string fileName) => Path.Combine(Folder, fileName);

        /// <summary>
        /// Creates a project as the new-project dialog does, with its first plan version.
        /// </summary>
        public Project NewProject()
        {
            var projects = Get<IProjectLogic>();
            Assert.True(projects.Create(new ProjectDescriptor { Title = "Pump" }, true));
            return projects.ActiveProject;
        }

        /// <summary>
        /// Adds a DXF drawing to the plan version as the project explorer does.
        /// </summary>
        public DocumentVersion AddDrawing(InspectionPlanVersion planVersion, string fileName = "Part.dxf")
        {
            File.WriteAllText(PathOf(fileName), "0\nSECTION\n0\nENDSEC\n0\nEOF\n");
            var descriptor = new DocumentVersionDescriptor { FilePath = PathOf(fileName) };
            Get<IDocumentVersionLogic>().Add(new[] { descriptor }, planVersion, false);
            return descriptor.DocumentVersion;
        }

        /// <summary>
        /// The events of the type that the program publishes from now on.
        /// </summary>
        public List<T> Record<T>()
        {
            var recorder = new Recorder<T>();
            Get<IEventAggregator>().SubscribeEvent(recorder);
            return recorder.Events;
        }

        public void Dispose()
        {
            Kernel.Dispose();
            Directory.Delete(Folder, true);
        }

        private class Recorder<T> : ISubscriber<T>
        {
            public List<T> Events { get; } = new List<T>();

            public void OnEventHandler(T e) => Events.Add(e);
        }
    }
}
