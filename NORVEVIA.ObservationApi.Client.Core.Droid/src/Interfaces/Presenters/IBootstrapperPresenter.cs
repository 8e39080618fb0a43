/*
 * Declares a presenter with a single OnCreate entry point that takes no view.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IBootstrapperPresenter
    {
        void OnCreate();
    }
}
