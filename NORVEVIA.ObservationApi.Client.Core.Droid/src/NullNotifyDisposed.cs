/*
 * Do-nothing INotifyDisposed shared through Instance, for callers that need one but have nothing
 * to run.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public class NullNotifyDisposed : INotifyDisposed
    {
        private NullNotifyDisposed()
        {
        }

        public void NotifyDisposed()
        {
        }

        public static INotifyDisposed Instance = new NullNotifyDisposed();
    }
}
