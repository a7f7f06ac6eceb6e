using System;
using System.Runtime.Serialization;

namespace Telvatec.Syretia.Logic.Exporter.Contract
{
    /// <summary>
    /// Just an exception
    /// </summary>
    [Serializable]
    public class TargetExporterException : Exception
    {
        /// <summary>
        /// Just an exception
        /// </summary>
        public TargetExporterException()
        {
        }

        /// <summary>
        /// Just an exception
        /// </summary>
        /// <param name="message">Exception Message</param>
        public TargetExporterException(string message)
            : base(message)
        {
        }

        ///<inheritdoc/>
        public TargetExporterException(string message, Exception inner)
            : base(message, inner)
        {
        }

        ///<inheritdoc/>
        protected TargetExporterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
