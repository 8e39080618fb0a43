/*
 * Small logging helpers: quoting values for messages, logging an unhandled exception at Fatal, and
 * a timing scope that returns a no-op disposable.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public static class LogUtils
    {
        public static string ToDisplayString(params object[] args)
        {
            // Each value is wrapped in single quotes and the results are joined with ", ", so
            // ("a", 1, null) gives "'a', '1', ''".
            return string.Join(", ", args.Select(value => string.Format("'{0}'", value)));
        }

        public static IDisposable TimedDebugLog(this ILogger logger, Func<long, string> func)
        {
            // Returns the shared no-op disposable, so func is never called and nothing is timed or
            // logged.
            return NullDisposable.Instance;
        }

        public static void LogFatalUnhandledException(ILogger logger, Exception e)
        {
            if (e != null)
            {
                // With an exception, its message goes into the text and the exception is passed
                // along; without one, only the fixed text is logged.
                logger.Fatal(m => m("An unhandled exception occurred: '{0}'", e.Message), e);
            }
            else
            {
                logger.Fatal(m => m("An unhandled exception occurred."));
            }
        }

        private class NullDisposable : IDisposable
        {
            public static readonly IDisposable Instance = new NullDisposable();

            private NullDisposable()
            {
            }

            public void Dispose()
            {
            }
        }

        private class TimedDebugLogMessage : IDisposable
        {
            private readonly ILogger _logger;
            private readonly Func<long, string> _func;
            private readonly Stopwatch _stopwatch;

            public TimedDebugLogMessage(ILogger logger, Func<long, string> func)
            {
                if (logger == null) throw new ArgumentNullException("logger");
                if (func == null) throw new ArgumentNullException("func");

                _logger = logger;
                _func = func;
                _stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                _stopwatch.Stop();
                // func receives the elapsed milliseconds after the stopwatch stops. Passing its
                // result as the argument to "{0}" keeps braces in that text from being read as
                // format items.
                _logger.Debug(m => m("{0}", _func(_stopwatch.ElapsedMilliseconds)));
            }
        }
    }
}
