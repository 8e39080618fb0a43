/*
 * Declares the presenter for the add-location screen. It exposes owner and name label texts and a
 * title, receives the view in OnCreate, and performs the add through AddLocation.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IAddLocationPresenter
    {
        string LocationOwnerText { get; }

        string LocationNameText { get; }

        string AddLocationTitle { get; }

        void OnCreate(IAddLocationView view);

        void AddLocation();
    }
}
