/*
 * Builds a zip archive of diagnostic text. WriteDiagnosticReport first collects (entry name, text)
 * pairs in memory: system and license summaries, serialized settings, an optional exception
 * description, several configuration files and matching log files from a temp folder. It then
 * writes each pair as one archive entry. A failure to read a single file becomes that entry's
 * text, so one unreadable file does not stop the report. Errors from listing the log folder or
 * from creating the output file propagate to the caller.
 */
namespace Telvatec.Syretia.Ui.ViewModels;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.Settings;
using Telvatec.Syretia.Logic.LicenseChecker.Contract;

public class Diagnosis
{
    private readonly ISettingsManager _settingsManager;
    private readonly ILicenseChecker _licenseChecker;

    public Diagnosis(ISettingsManager settingsManager, ILicenseChecker licenseChecker)
    {
        _settingsManager = settingsManager;
        _licenseChecker = licenseChecker;
    }

    /// <summary>
    /// FileMode.Create creates fileName or overwrites it. Entries are written in list order, and
    /// each entry is named by file name only, so two files with the same name give two entries with
    /// that name.
    /// </summary>
    public void WriteDiagnosticReport(string fileName, Exception exception = null)
    {
        var entries = new List<Tuple<string, string>>
                          {
                              new("SystemInfo.txt", GetSystemInfo()),
                              new("LicenseInfo.txt", GetLicenseInfo()),
                              new("Settings.json", _settingsManager.Settings.Serialize()),
                          };

        // ErrorDescription.txt is added only when an exception is passed, after the settings entry
        // and before the configuration files.
        if (exception != null)
        {
            entries.Add(new Tuple<string, string>("ErrorDescription.txt", GetExceptionInfos(exception)));
        }

        AppendFileIfExists(entries, _settingsManager.CharacteristicClassesPath);
        AppendFileIfExists(entries, _settingsManager.CharacteristicTagsPath);
        AppendFileIfExists(entries, _settingsManager.SpecialCategoriesPath);
        AppendFileIfExists(entries, _settingsManager.StampTemplatesPath);
        AppendFileIfExists(entries, Path.Combine(_settingsManager.GetConfigDir(), "JsonData", "UiAccess.json"));
        // Only files in the temp-folder log directory that match the pattern are included. If that
        // directory does not exist, Directory.GetFiles throws before the archive file is opened.
        AppendAllFilesInDirectory(entries, Path.Combine(Path.GetTempPath(), "TELVATEC GmbH", "Logs"), "*InfraConvert*.csv");

        using (var fileStream = new FileStream(fileName, FileMode.Create))
        {
            // leaveOpen is true, so disposing the archive leaves fileStream to be closed by the
            // outer using. The zip's central directory is written when the archive is disposed, so
            // the file is complete only after this block ends.
            using (var zip = new ZipArchive(fileStream, ZipArchiveMode.Create, true))
            {
                foreach (var entry in entries)
                {
                    using (var stream = zip.CreateEntry(entry.Item1, CompressionLevel.Fastest).Open())
                    {
                        // Disposing the writer flushes the text into the entry stream.
                        // StreamWriter's default encoding is UTF-8 without a byte order mark.
                        using (var innerWriter = new StreamWriter(stream))
                        {
                            innerWriter.Write(entry.Item2);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each path always yields exactly one entry: the file content, a not-found note or an error
    /// note with the exception message. This way the report shows which expected file was missing
    /// or unreadable.
    /// </summary>
    private void AppendFileIfExists(ICollection<Tuple<string, string>> collection, string filename)
    {
        try
        {
            if (File.Exists(filename))
            {
                collection.Add(new Tuple<string, string>(Path.GetFileName(filename), File.ReadAllText(filename)));
            }
            else
            {
                collection.Add(new Tuple<string, string>(Path.GetFileName(filename), "Could not find file!"));
            }
        }
        catch (Exception e)
        {
            collection.Add(new Tuple<string, string>(Path.GetFileName(filename), "Error reading file: " + e.Message));
        }
    }

    /// <summary>
    /// GetFiles sits outside the try, so a listing failure propagates. Only per-file read errors
    /// are turned into entry text.
    /// </summary>
    private void AppendAllFilesInDirectory(ICollection<Tuple<string, string>> collection, string pathname, string filter = "*")
    {
        var files = Directory.GetFiles(pathname, filter);
        foreach (var file in files)
        {
            try
            {
                collection.Add(new Tuple<string, string>(Path.GetFileName(file), File.ReadAllText(file)));
            }
            catch (Exception e)
            {
                collection.Add(new Tuple<string, string>(Path.GetFileName(file), "Error reading file: " + e.Message));
            }
        }
    }

    /// <summary>
    /// The text is a header line with the version, then the local time in the full date/time
    /// pattern, then the message chain, then the outer exception's stack trace only.
    /// </summary>
    private string GetExceptionInfos(Exception e)
    {
        return $"Infra CONVERT {Version}{Environment.NewLine}{DateTime.Now:F}{Environment.NewLine}{GetExceptionHierarchy(e)}{e.StackTrace}";
    }

    /// <summary>
    /// Recursion follows the InnerException chain from outermost to innermost, one message per
    /// line; an outer "A" wrapping "B" gives "A", newline, "B", newline.
    /// </summary>
    private string GetExceptionHierarchy(Exception e)
    {
        var messageHierarchy = e.Message + Environment.NewLine;
        if (e.InnerException == null)
        {
            return messageHierarchy;
        }

        return messageHierarchy + GetExceptionHierarchy(e.InnerException);
    }

    /// <summary>
    /// The count line reads 0 when GetAdapters returns null. Otherwise each returned adapter string
    /// follows it on its own line.
    /// </summary>
    private string GetSystemInfo()
    {
        var adapters = D3D9Wrapper.GetAdapters();
        var info = new List<string>
                      {
                          Environment.OSVersion.ToString(),
                          Environment.Is64BitOperatingSystem ? "64 Bit" : "32 Bit",
                          Environment.MachineName,
                          $"Number of CPUS : {Environment.ProcessorCount}",
                          $"Number of Graphics video controllers: {adapters?.Length ?? 0}"
                      };

        if (adapters != null)
        {
            info.AddRange(adapters);
        }

        return string.Join(Environment.NewLine, info);
    }

    /// <summary>
    /// Because of the null-conditional access, a null License leaves only the labels with empty
    /// values on the six license lines.
    /// </summary>
    private string GetLicenseInfo()
    {
        return $"Demo: {(_licenseChecker.IsDemo ? "Yes" : "No")}{Environment.NewLine}" +
               $"Professional: {(_licenseChecker.HasProOption ? "Yes" : "No")}{Environment.NewLine}" +
               $"IGES: {(_licenseChecker.HasIgesOption ? "Yes" : "No")}{Environment.NewLine}" +
               $"Status: {_licenseChecker.Status:G}{Environment.NewLine}" +
               $"Quantity: {_licenseChecker.License?.Quantity}{Environment.NewLine}" +
               $"Customer: {_licenseChecker.License?.CustomerCompany}{Environment.NewLine}" +
               $"Distributor: {_licenseChecker.License?.Distributor}{Environment.NewLine}" +
               $"Expiration: {_licenseChecker.License?.Expiration:G}{Environment.NewLine}" +
               $"Registration Key: {_licenseChecker.License?.RegistrationKey}{Environment.NewLine}" +
               $"Id: {_licenseChecker.License?.LicenseId}{Environment.NewLine}";
    }

    /// <summary>
    /// Evaluated on every access from the file version resource of the entry assembly's file on
    /// disk.
    /// </summary>
    public static string Version => FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
}
