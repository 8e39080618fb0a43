/*
 * Declares a hook that adds details to an existing LogEntry; it returns nothing, so it changes the
 * entry in place.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public interface ILogEntryDetailsProvider
    {
        void AttachDetailsTo(LogEntry logEntry);
    }
}
