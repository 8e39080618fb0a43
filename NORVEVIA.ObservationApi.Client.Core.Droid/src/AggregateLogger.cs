/*
 * Fans each logging call out to every logger in the array, in array order, by applying to each one
 * the action that the LoggerDecorator base passes to LogImpl.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class AggregateLogger : LoggerDecorator
    {
        private readonly ILogger[] _loggers;

        public AggregateLogger(ILogger[] loggers)
        {
            _loggers = loggers ?? throw new ArgumentNullException(nameof(loggers));
        }

        protected override void LogImpl(Action<ILogger> func)
        {
            foreach (var logger in _loggers)
            {
                func(logger);
            }
        }
    }
}
