/*
 * Declares the exception type for database-context failures and a logger that hands Info, Warn,
 * Error and Fatal records to the single shared DbLoggerBuffer instance, together with the logger's
 * name and any exception. Debug records are dropped, because both Debug overrides leave the
 * callback uninvoked.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Follows the standard exception shape: a parameterless constructor, one taking a message, one
    /// taking a message and an inner exception, and the protected serialization constructor that
    /// rebuilds the exception from SerializationInfo.
    /// </summary>
    public class DbContextException : Exception
    {
        public DbContextException() { }
        public DbContextException(string message) : base(message) { }
        protected DbContextException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public DbContextException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Name comes from LoggerBase, which rejects null, so every entry forwarded to the buffer
    /// carries a non-null logger name.
    /// </summary>
    public class DbLogger : LoggerBase
    {
        public DbLogger(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Never calls formatMessageCallback, so the arguments of Debug calls are never formatted
        /// or stored.
        /// </summary>
        public override void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public override void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
            RecordLogEntry(LogLevel.Info, formatMessageCallback);
        }

        public override void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
            RecordLogEntry(LogLevel.Warn, formatMessageCallback);
        }

        public override void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
            RecordLogEntry(LogLevel.Error, formatMessageCallback);
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
            RecordLogEntry(LogLevel.Fatal, formatMessageCallback);
        }

        public override void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public override void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            RecordLogEntry(LogLevel.Info, formatMessageCallback, e);
        }

        public override void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            RecordLogEntry(LogLevel.Warn, formatMessageCallback, e);
        }

        public override void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            RecordLogEntry(LogLevel.Error, formatMessageCallback, e);
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            RecordLogEntry(LogLevel.Fatal, formatMessageCallback, e);
        }

        /// <summary>
        /// The callback is passed on unevaluated, so the buffer decides when and whether the
        /// message text is built. The overloads without an exception pass null through the default
        /// parameter.
        /// </summary>
        private void RecordLogEntry(LogLevel logLevel, Action<FormatMessageHandler> formatMessageCallback, Exception e = null)
        {
            DbLoggerBuffer.Instance.RecordLogEntry(Name, logLevel, formatMessageCallback, e);
        }
    }
}
