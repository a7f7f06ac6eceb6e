using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.CrossCutting.Common
{
    /// <summary>
    /// Logger handed to every class. Format strings take their arguments as in string.Format.
    /// </summary>
    public interface ILogging
    {
        /// <summary>
        /// Lowest level written: 0 = Trace, 1 = Debug, 2 = Info.
        /// </summary>
        int LoggingLevel { get; set; }

        /// <summary>
        /// Warnings and errors of this program run, each as "type;message;exception".
        /// </summary>
        IList<string> MemoryLogs { get; }

        /// <summary>
        /// Writes the name of the calling method at trace level.
        /// </summary>
        void Trace();

        void Trace(string message, params object[] args);

        /// <summary>
        /// Writes the name of the calling method at debug level.
        /// </summary>
        void Debug();

        void Debug(string message, params object[] args);

        void Info(string message, params object[] args);

        void Info(Exception exception, string message, params object[] args);

        void Warn(string message, params object[] args);

        void Warn(Exception exception, string message, params object[] args);

        void Warn(string message, Exception exception);

        void Error(string message, params object[] args);

        void Error(Exception exception);

        void Error(Exception exception, string message, params object[] args);

        void Error(string message, Exception exception);

        void Fatal(string message, params object[] args);

        void Fatal(Exception exception);

        void Fatal(Exception exception, string message, params object[] args);

        /// <summary>
        /// Writes the name of the calling method with the given arguments at info level.
        /// </summary>
        void InfoFunction(params object[] args);

        /// <summary>
        /// Writes the name of the calling method with the given arguments at debug level.
        /// </summary>
        void DebugFunction(params object[] args);
    }
}
