/*
 * Gives access to a view's observation presenter through both the base and the full interface.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IHasObservationPresenter
    {
        IObservationPresenterBase ObservationPresenterBase { get; }
        IObservationPresenter ObservationPresenter { get; }
    }
}
