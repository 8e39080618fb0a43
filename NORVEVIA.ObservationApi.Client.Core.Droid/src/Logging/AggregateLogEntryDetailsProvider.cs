/*
 * Combines several detail providers into one, letting each attach its details to the same log
 * entry in turn.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public class AggregateLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        private readonly ILogEntryDetailsProvider[] _providers;

        public AggregateLogEntryDetailsProvider(params ILogEntryDetailsProvider[] providers)
        {
            _providers = providers;
        }

        /// <summary>
        /// Providers run in the order given to the constructor. An exception from one stops the
        /// loop, so the providers after it add nothing.
        /// </summary>
        public void AttachDetailsTo(LogEntry logEntry)
        {
            foreach (var provider in _providers)
            {
                provider.AttachDetailsTo(logEntry);
            }
        }
    }
}
