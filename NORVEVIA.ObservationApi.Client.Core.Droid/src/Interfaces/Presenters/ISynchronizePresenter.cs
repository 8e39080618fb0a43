/*
 * Declares two operations, synchronize and start download, each acting on a synchronizable view.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ISynchronizePresenter
    {
        void Synchronize(ISynchronizableView view);

        void StartDownload(ISynchronizableView view);
    }
}
