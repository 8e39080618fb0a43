/*
 * Base for loggers: it holds a non-null name and gives every level, with and without an exception,
 * an empty virtual body. A subclass overrides only the levels it writes, and the rest are dropped
 * without invoking the callback.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public abstract class LoggerBase : ILogger
    {
        #region Fields

        private readonly string _name;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// A null name throws ArgumentNullException.
        /// </summary>
        protected LoggerBase(string name)
        {
            if (name == null) throw new ArgumentNullException("name");

            _name = name;
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get { return _name; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Because the callback is never invoked, an ignored message costs no string formatting.
        /// </summary>
        public virtual void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public virtual void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public virtual void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public virtual void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public virtual void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        /// <summary>
        /// The overloads with an exception are separate virtuals, so overriding one leaves the
        /// other a no-op; AppCenterLogger, for example, overrides only Error with an exception.
        /// </summary>
        public virtual void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public virtual void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public virtual void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public virtual void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public virtual void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        #endregion
    }
}
