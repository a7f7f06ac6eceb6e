/*
 * Wraps named NLog loggers behind ILogging. The static constructor runs once, before the first
 * instance exists. If NLog has no configuration, it builds a rolling CSV file target with a Debug
 * rule; otherwise it takes the first existing rule as the file rule. In both cases it adds the
 * shared memory target for warnings and above and installs the result. Each instance holds one
 * named logger, while LoggingLevel changes the file rule for every instance at once. The
 * argument-free Trace and Debug and the Function methods log the calling method's name, found by
 * walking the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Telvatec.Syretia.CrossCutting.Common;

namespace Telvatec.Syretia.CrossCutting.NLogging
{
    /// <summary>
    /// ILogging over NLog. Without an NLog configuration of the program, the log goes to a CSV file
    /// per process under %TEMP%\TELVATEC GmbH\Logs, where the diagnosis report collects it.
    /// Warnings and errors are also kept in memory for the info bar.
    /// </summary>
    public class NLogging : ILogging
    {
        /// <summary>
        /// Static, so every instance writes to one buffer that MemoryLogs returns; a warning
        /// without exception is stored as "WARN;message;" with an empty last field.
        /// </summary>
        private static readonly MemoryTarget Memory = new MemoryTarget("memory")
        {
            Layout = "${uppercase:${level}};${message};${exception:format=tostring}"
        };

        /// <summary>
        /// The rule that LoggingLevel reads and sets; it is null when an existing configuration has
        /// no rules.
        /// </summary>
        private static readonly LoggingRule FileRule;

        private readonly Logger _logger;

        static NLogging()
        {
            var config = LogManager.Configuration;
            // Null means the program supplies no NLog configuration, so a default one is built
            // here.
            if (config == null)
            {
                config = new LoggingConfiguration();
                // Rotates daily and keeps at most 5 numbered archives; with KeepFileOpen false the
                // file is closed again after each write.
                var file = new FileTarget("file")
                {
                    FileName = "${tempdir}/TELVATEC GmbH/Logs/log.${processname}.csv",
                    ArchiveFileName = "${tempdir}/TELVATEC GmbH/Logs/log.${processname}.{##}.csv",
                    MaxArchiveFiles = 5,
                    ArchiveEvery = FileArchivePeriod.Day,
                    ArchiveNumbering = ArchiveNumberingMode.Rolling,
                    KeepFileOpen = false,
                    Encoding = System.Text.Encoding.Unicode,
                    Layout = new CsvLayout()
                    {
                        Columns =
                        {
                            new CsvColumn("Time", "${longdate}"),
                            new CsvColumn("Level", "${uppercase:${level}}"),
                            new CsvColumn("Logger", "${logger}"),
                            new CsvColumn("Message", "${message}"),
                            new CsvColumn("Exception", "${exception:format=tostring}"),
                        }
                    }
                };
                config.AddTarget(file);
                // Debug and above go to the file, so Trace is dropped until LoggingLevel is
                // lowered to 0.
                FileRule = new LoggingRule("*", LogLevel.Debug, file);
                config.LoggingRules.Add(FileRule);
            }
            else
            {
                // Only the first existing rule is governed by LoggingLevel; any further rules keep
                // their own levels.
                FileRule = config.LoggingRules.FirstOrDefault();
            }

            config.AddTarget(Memory);
            // The memory rule always collects Warn and above, since LoggingLevel changes only
            // FileRule.
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Warn, Memory));
            // Assigning the configuration applies it, so this must come after the memory target
            // and rule are added.
            LogManager.Configuration = config;
        }

        /// <summary>
        /// A logger named after the class that uses it.
        /// </summary>
        public NLogging(string className)
        {
            // A null class name falls back to the logger name "NLogging".
            _logger = LogManager.GetLogger(className ?? nameof(NLogging));
        }

        public int LoggingLevel
        {
            // Lowest enabled ordinal of the file rule, e.g. 1 (Debug) after the default setup; 2
            // (Info) when there is no file rule.
            get => FileRule?.Levels.Min(l => l.Ordinal) ?? LogLevel.Info.Ordinal;
            set
            {
                // Without a file rule the new level is ignored.
                if (FileRule == null)
                {
                    return;
                }

                // Enables every level from the given ordinal up to Fatal, e.g. 2 enables Info
                // through Fatal; reconfiguring makes loggers already created use the change.
                FileRule.SetLoggingLevels(LogLevel.FromOrdinal(value), LogLevel.Fatal);
                LogManager.ReconfigExistingLoggers();
            }
        }

        public IList<string> MemoryLogs => Memory.Logs;

        public void Trace()
        {
            _logger.Trace(CallerName());
        }

        public void Trace(string message, params object[] args)
        {
            _logger.Trace(message, args);
        }

        public void Debug()
        {
            _logger.Debug(CallerName());
        }

        public void Debug(string message, params object[] args)
        {
            _logger.Debug(message, args);
        }

        public void Info(string message, params object[] args)
        {
            _logger.Info(message, args);
        }

        public void Info(Exception exception, string message, params object[] args)
        {
            _logger.Info(exception, message, args);
        }

        public void Warn(string message, params object[] args)
        {
            _logger.Warn(message, args);
        }

        public void Warn(Exception exception, string message, params object[] args)
        {
            _logger.Warn(exception, message, args);
        }

        public void Warn(string message, Exception exception)
        {
            _logger.Warn(exception, message);
        }

        public void Error(string message, params object[] args)
        {
            _logger.Error(message, args);
        }

        public void Error(Exception exception)
        {
            _logger.Error(exception, exception.Message);
        }

        public void Error(Exception exception, string message, params object[] args)
        {
            _logger.Error(exception, message, args);
        }

        public void Error(string message, Exception exception)
        {
            _logger.Error(exception, message);
        }

        public void Fatal(string message, params object[] args)
        {
            _logger.Fatal(message, args);
        }

        public void Fatal(Exception exception)
        {
            _logger.Fatal(exception, exception.Message);
        }

        public void Fatal(Exception exception, string message, params object[] args)
        {
            _logger.Fatal(exception, message, args);
        }

        public void InfoFunction(params object[] args)
        {
            // Called from Foo.Bar as InfoFunction(3, new[] { 1, 2 }), this logs "Foo.Bar(3, [1,
            // 2])".
            _logger.Info(CallerName() + "(" + FormatArguments(args) + ")");
        }

        public void DebugFunction(params object[] args)
        {
            _logger.Debug(CallerName() + "(" + FormatArguments(args) + ")");
        }

        /// <summary>
        /// Type and method two frames up: the method that called the public logging method.
        /// </summary>
        private static string CallerName()
        {
            // Frame 0 is CallerName, 1 the public logging method, 2 its caller, so CallerName must
            // be called directly from that public method or the wrong method is named.
            var method = new StackFrame(2).GetMethod();
            // No frame gives an empty name; a method without declaring type gives ".Name".
            return method == null ? string.Empty : method.DeclaringType?.Name + "." + method.Name;
        }

        /// <summary>
        /// Arguments separated by commas; a collection (other than a string) shows its items.
        /// </summary>
        private static string FormatArguments(object[] args)
        {
            // Strings are excluded because they enumerate as characters; items inside a collection
            // are printed with their own ToString, one level deep.
            return string.Join(", ", args.Select(a => a is IEnumerable items && !(a is string)
                ? "[" + string.Join(", ", items.Cast<object>()) + "]"
                : a?.ToString()));
        }
    }
}
