/*
 * Logger that writes to the Android system log under one fixed tag and prefixes each message with
 * the logger's name. Debug calls are discarded. Info, Warn and Error map to the Android levels of
 * the same names, and Fatal is sent to Log.Wtf. Each method hands the caller's callback a
 * formatting delegate, so the message text is built only when that callback invokes it.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    /// <summary>
    /// Forwards log-messages to standard android-logger.
    /// </summary>
    public class AndroidLogger : LoggerBase
    {
        private readonly string _tag;

        public AndroidLogger(string name, string tag)
            : base(name)
        {
            // Whitespace-only tags are rejected, along with null and empty ones.
            if (string.IsNullOrWhiteSpace(tag))
                throw new ArgumentNullException("tag");

            _tag = tag;
        }

        private string Tag
        {
            get { return _tag; }
        }

        #region LoggerBase impl
        /// <summary>
        /// Ignore this log-message
        /// </summary>
        public override void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        /// <summary>
        /// Ignore this log-message
        /// </summary>
        public override void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        /// <see cref="Trace"/>
        public override void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
            // Nothing is written if the callback never invokes the delegate it receives.
            formatMessageCallback((format, args) => Android.Util.Log.Info(Tag, FormatMessage(format, args)));
        }

        /// <see cref="Trace"/>
        public override void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            // Exception overloads convert the .NET exception to a Java Throwable, so Android logs
            // its stack trace with the message.
            formatMessageCallback((format, args) => Android.Util.Log.Info(Tag, Java.Lang.Throwable.FromException(e), FormatMessage(format, args)));
        }

        /// <see cref="Trace"/>
        public override void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Warn(Tag, FormatMessage(format, args)));
        }

        /// <see cref="Trace"/>
        public override void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Warn(Tag, Java.Lang.Throwable.FromException(e), FormatMessage(format, args)));
        }

        /// <see cref="Trace"/>
        public override void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Error(Tag, FormatMessage(format, args)));
        }

        /// <see cref="Trace"/>
        public override void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Error(Tag, Java.Lang.Throwable.FromException(e), FormatMessage(format, args)));
        }

        /// <see cref="Trace"/>
        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
            // Fatal is logged as Wtf, Android's level for conditions that should never happen.
            formatMessageCallback((format, args) => Android.Util.Log.Wtf(Tag, FormatMessage(format, args)));
        }

        /// <see cref="Trace"/>
        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Wtf(Tag, Java.Lang.Throwable.FromException(e), FormatMessage(format, args)));
        }

        /// <summary>
        /// Example: logger name Sync, format 'Saved {0} items' and args [3] give '[Sync] Saved 3
        /// items'.
        /// </summary>
        private string FormatMessage(string format, params object[] args)
        {
            // The format always goes through string.Format, so literal braces in a message must be
            // doubled.
            return string.Format("[{0}] {1}", Name, string.Format(format, args));
        }
        #endregion
    }
}
