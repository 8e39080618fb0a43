/*
 * Contract with one method, NotifyDisposed, that takes and returns nothing.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public interface INotifyDisposed
    {
        void NotifyDisposed();
    }
}
