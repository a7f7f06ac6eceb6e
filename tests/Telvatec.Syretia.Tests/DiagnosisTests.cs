using System;
using System.IO;
using System.IO.Compression;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Ui.ViewModels;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class DiagnosisTests
    {
        [Fact]
        public void ReportHoldsTheLogAndTheSettings()
        {
            using var program = new ProgramUnderTest();
            var log = Path.Combine(Path.GetTempPath(), "TELVATEC GmbH", "Logs", $"log.InfraConvert.{Guid.NewGuid():N}.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "Time;Level;Logger;Message;Exception");
            program.Get<ISettingsManager>().Settings.DfdFileExtension.Value = "dfq";
            try
            {
                program.Get<Diagnosis>().WriteDiagnosticReport(program.PathOf("report.zip"));
            }
            finally
            {
                File.Delete(log);
            }

            using var zip = ZipFile.OpenRead(program.PathOf("report.zip"));
            Assert.Contains("Time;Level", Entry(zip, Path.GetFileName(log)));
            Assert.Contains("\"dfq\"", Entry(zip, "Settings.json"));
        }

        private static string Entry(ZipArchive zip, string name)
        {
            using var reader = new StreamReader(zip.GetEntry(name).Open());
            return reader.ReadToEnd();
        }
    }
}
