/*
 * Forwards all logging to a logger created on first use from the given factory function.
 */
using System;
using System.Threading;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public class LoggerProxy : LoggerDecorator
    {
        private readonly Lazy<ILogger> _impl;

        public LoggerProxy(Func<ILogger> loggerFactory)
        {
            // PublicationOnly lets racing threads each run the factory and keeps the first result.
            // A factory exception is not cached, so the next log call retries.
            _impl = new Lazy<ILogger>(loggerFactory, LazyThreadSafetyMode.PublicationOnly);
        }

        protected override void LogImpl(Action<ILogger> func)
        {
            func(_impl.Value);
        }
    }
}
