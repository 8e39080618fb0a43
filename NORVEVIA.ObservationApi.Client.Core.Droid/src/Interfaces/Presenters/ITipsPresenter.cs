/*
 * Declares a presenter whose one member receives the tips view on creation.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ITipsPresenter
    {
        void OnCreate(ITipsView view);
    }
}
