/*
 * Supplies NLog-backed loggers to the framework through one LogFactory, built once in the static
 * constructor. It first tries an XML config file named after the process, kept in a Logging folder
 * under the common application data folder. If that file is absent, the embedded nlog.config is
 * written there first. If anything in that step throws, it falls back to a configuration built in
 * code that writes CSV files to the temp directory. CreateLogger then wraps a named NLog Logger in
 * MyLogger.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Config;
using NLog.Internal.Fakeables;
using NLog.Layouts;
using NLog.Targets;

namespace Common.LicenseService
{
    internal class MyLoggerProvider : ILoggerProvider
    {
        /// <summary>
        /// This field is shared by all provider instances and is assigned in the static
        /// constructor, either from the file or from the fallback.
        /// </summary>
        private static readonly LogFactory FactoryInstance;

        public void Dispose()
        {
        }

        static MyLoggerProvider()
        {
            try
            {
                // Any exception thrown while finding, exporting or loading the config file is
                // swallowed. That leaves FactoryInstance null, which selects the fallback below.
                FactoryInstance = new LogFactory(new XmlLoggingConfiguration(GetNLogConfigFilePath()));
            }
            catch (Exception)
            {
            }

            if (FactoryInstance == null)
            {
                LoggingConfiguration config = new LoggingConfiguration();
                using (FileTarget file = new FileTarget())
                {
                    file.Name = "file";
                    // These are NLog layout renderers: the log file goes under the temp directory
                    // and its name includes the process name.
                    file.FileName = "${tempdir}/TELVATEC GmbH/Logs/log.${processname}.csv";
                    // Archives roll over daily into files numbered with two digits through {##},
                    // and at most five archives are kept.
                    file.ArchiveFileName = "${tempdir}/TELVATEC GmbH/Logs/log.${processname}.{##}.csv";
                    file.MaxArchiveFiles = 5;
                    file.ArchiveEvery = FileArchivePeriod.Day;
                    file.ArchiveNumbering = ArchiveNumberingMode.Rolling;
                    file.KeepFileOpen = false;
                    file.Encoding = System.Text.Encoding.Unicode;
                    file.Layout = new CsvLayout()
                    {
                        Columns =
                        {
                            new CsvColumn("Time", "${longdate}"),
                            new CsvColumn("Level", "${uppercase:${level}}"),
                            new CsvColumn("Logger", "${logger}"),
                            new CsvColumn("Message", "${message}"),
                            new CsvColumn("Exception", "${exception:format=tostring}"),
                        }
                    };
                    config.AddTarget("file", file);
                    NullTarget blackhole = new NullTarget();
                    config.AddTarget("blackhole", blackhole);
                    // Because this rule is Final, Microsoft.* messages from Trace through Info
                    // stop at the null target. Only framework warnings and above go on to the file
                    // rule.
                    LoggingRule blackholeRule = new LoggingRule("Microsoft.*", NLog.LogLevel.Trace, NLog.LogLevel.Info, blackhole);
                    blackholeRule.Final = true;
                    config.LoggingRules.Add(blackholeRule);
                    // All other loggers write Debug and above to the CSV file.
                    LoggingRule rule1 = new LoggingRule("*", NLog.LogLevel.Debug, file);
                    config.LoggingRules.Add(rule1);
                }

                FactoryInstance = new LogFactory(config);
            }
        }

        private static string GetNLogConfigFilePath()
        {
            // The process friendly name gives each executable its own config file. Service.exe
            // becomes Service.config, and a name without an extension just gets .config added.
            string processExecutableName = AppDomainWrapper.CurrentDomain.FriendlyName;
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string directoryName = Path.Combine(appDataFolder, "TELVATEC GmbH", "Common", "Logging") + Path.DirectorySeparatorChar;
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            var fileName = Path.ChangeExtension(directoryName + processExecutableName, ".config");
            // An existing file is never overwritten, so edits made to it persist. Only a missing
            // file is restored from the embedded resource.
            if (!File.Exists(fileName))
            {
                ExportFileFromResource(fileName);
            }
            return fileName;
        }

        private static void ExportFileFromResource(string destFileName)
        {
            var manifestResourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            // Takes the first embedded resource whose name ends in nlog.config, ignoring case.
            // Manifest resource names carry a namespace prefix, so an exact name match would not
            // work.
            string nLogConfigResource = manifestResourceNames.FirstOrDefault(str => str.EndsWith("nlog.config", StringComparison.OrdinalIgnoreCase));
            if (nLogConfigResource == null)
            {
                throw new FileNotFoundException("Did not find internal Resource: nlog.config");
            }

            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(nLogConfigResource);
            if (stream == null)
            {
                throw new InvalidOperationException("Could not open ManifestResourceStream");
            }

            // FileMode.Create creates the file or truncates an existing one before the copy.
            using (var fileStream = new FileStream(destFileName, FileMode.Create))
            {
                stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Each call returns a new wrapper around the factory's logger for that category name.
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
        {
            Logger logger = FactoryInstance.GetLogger(categoryName);
            return new MyLogger(logger);
        }
    }
}
