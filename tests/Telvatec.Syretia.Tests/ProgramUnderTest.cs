// Test helper: the program's own Ninject modules for the non-UI parts, joined as EntryPoint joins them, with the
// real SettingsManager over a temporary configuration folder that holds the shipped JsonData/ and ToleranceTables/,
// the stand-in CAD kernel, and the user's dialog answers.
using System;
using System.IO;
using Microsoft.EntityFrameworkCore.Migrations;
using Ninject;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Infrastructure.DiMappings;
using Telvatec.Syretia.Ui.Interactivity.Contract;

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

            Kernel = new StandardKernel(new CrossCuttingMappings(), new DataMappings(), new VersionManagementMappings(), new CadMappings());
            Kernel.Rebind<ISettingsManager>().To<SettingsManager>().InSingletonScope().WithConstructorArgument("configDirOverride", Folder);
            Kernel.Bind<IDialogService>().ToConstant(Dialogs);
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

        public void Dispose()
        {
            Kernel.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
