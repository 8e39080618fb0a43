/*
 * Implements every ILogger method by wrapping the call in a delegate and handing it to LogImpl. A
 * subclass therefore decides in one place which logger, if any, receives all ten calls. The
 * formatting callback and exception pass through unchanged.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public abstract class LoggerDecorator : ILogger
    {
        #region Public Methods and Operators

        /// <summary>
        /// These methods are not virtual, so subclasses cannot change single levels; only LogImpl
        /// can be overridden.
        /// </summary>
        public void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(x => x.Debug(formatMessageCallback));
        }

        public void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(x => x.Info(formatMessageCallback));
        }

        public void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(x => x.Warn(formatMessageCallback));
        }

        public void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(x => x.Error(formatMessageCallback));
        }

        public void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(x => x.Fatal(formatMessageCallback));
        }

        public void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(x => x.Debug(formatMessageCallback, e));
        }

        public void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(x => x.Info(formatMessageCallback, e));
        }

        public void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(x => x.Warn(formatMessageCallback, e));
        }

        public void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(x => x.Error(formatMessageCallback, e));
        }

        public void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(x => x.Fatal(formatMessageCallback, e));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receives an action that performs the original call on a target logger. An implementation
        /// that never invokes it drops the message.
        /// </summary>
        protected abstract void LogImpl(Action<ILogger> func);

        #endregion
    }
}
