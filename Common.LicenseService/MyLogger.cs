/*
 * Adapts an NLog Logger to the Microsoft.Extensions.Logging ILogger interface, so framework log
 * calls reach NLog targets. Log renders the text with the caller's formatter and forwards only
 * that text at the mapped level. The event id is not passed on, and the exception appears only if
 * the formatter puts it into the text.
 */
using System;
using Microsoft.Extensions.Logging;
using NLog;

namespace Common.LicenseService
{
    public class MyLogger : Microsoft.Extensions.Logging.ILogger
    {
        private readonly Logger _logger;

        public MyLogger(Logger logger)
        {
            _logger = logger;
        }

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            _logger.Log(Level(logLevel), formatter(state, exception));
        }

        /// <summary>
        /// Maps each framework level one to one: Critical becomes Fatal and None becomes Off. Any
        /// value outside the enum throws ArgumentOutOfRangeException, both from Log and from
        /// IsEnabled.
        /// </summary>
        public NLog.LogLevel Level(Microsoft.Extensions.Logging.LogLevel l)
        {
            switch (l)
            {
                case Microsoft.Extensions.Logging.LogLevel.Trace:
                    return NLog.LogLevel.Trace;
                case Microsoft.Extensions.Logging.LogLevel.Debug:
                    return NLog.LogLevel.Debug;
                case Microsoft.Extensions.Logging.LogLevel.Information:
                    return NLog.LogLevel.Info;
                case Microsoft.Extensions.Logging.LogLevel.Warning:
                    return NLog.LogLevel.Warn;
                case Microsoft.Extensions.Logging.LogLevel.Error:
                    return NLog.LogLevel.Error;
                case Microsoft.Extensions.Logging.LogLevel.Critical:
                    return NLog.LogLevel.Fatal;
                case Microsoft.Extensions.Logging.LogLevel.None:
                    return NLog.LogLevel.Off;
                default:
                    throw new ArgumentOutOfRangeException(nameof(l), l, null);
            }
        }

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            return _logger.IsEnabled(Level(logLevel));
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Scopes are not supported: the state is ignored and null is returned.
            return null;
        }
    }
}
