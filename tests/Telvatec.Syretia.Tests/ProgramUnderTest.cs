// Test helper: the program's own kernel, set up with its Ninject modules as EntryPoint does, with the
// real SettingsManager over a temporary configuration folder that holds the shipped JsonData/ and ToleranceTables/,
// the stand-in CAD kernel, and the user's dialog answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore.Migrations;
using Ninject.Modules;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Infrastructure.DiMappings;
using Telvatec.Syretia.Logic;
using Telvatec.Syretia.Logic.DataClasses;
using Telvatec.Syretia.Ui.Interactivity.Contract;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public sealed class ProgramUnderTest : IDisposable
    {
        private readonly List<object> _recorders = new List<object>();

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

            IocKernel.Initialize(Mappings.Mapping.Append(new UserSide(Folder, Dialogs)).ToArray());
            Get<ISettingsManager>().Settings.ToleranceTablePath.Value = Path.Combine(Folder, "ToleranceTables");
            if (Type.GetType("Mono.Runtime") != null)
            {
                Get<DatabaseContextOptions>().ReplaceService<IMigrationsAssembly, MonoMigrationsAssembly>();
            }
        }

        public string Folder { get; }

        public DialogAnswers Dialogs { get; } = new DialogAnswers();

        public T Get<T>() => IocKernel.Get<T>();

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
        /// The events of the type that the program publishes from now on; the recorder is kept here.
        /// </summary>
        public List<T> Record<T>()
        {
            var recorder = new Recorder<T>();
            _recorders.Add(recorder);
            Get<IEventAggregator>().SubscribeEvent(recorder);
            return recorder.Events;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// What the program gets from this machine and its user: the configuration folder and the dialog answers.
        /// </summary>
        private class UserSide : NinjectModule
        {
            private readonly string _folder;
            private readonly DialogAnswers _dialogs;

            public UserSide(string folder, DialogAnswers dialogs)
            {
                _folder = folder;
                _dialogs = dialogs;
            }

            public override void Load()
            {
                Rebind<ISettingsManager>().To<SettingsManager>().InSingletonScope().WithConstructorArgument("configDirOverride", _folder);
                Rebind<IDialogService>().ToConstant(_dialogs);
            }
        }

        private class Recorder<T> : ISubscriber<T>
        {
            public List<T> Events { get; } = new List<T>();

            public void OnEventHandler(T e) => Events.Add(e);
        }
    }
}
