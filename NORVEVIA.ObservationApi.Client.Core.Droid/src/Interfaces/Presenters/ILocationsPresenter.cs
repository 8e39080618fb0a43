/*
 * Declares the location picker presenter, parallel to the location owner picker: a list of
 * locations, the selected id, a title, whether adding is allowed, and selection by passing a
 * MutableLocation.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ILocationsPresenter
    {
        bool AddLocationsAllowed { get; }

        List<MutableLocation> Locations { get; }

        string SelectedLocationId { get; }

        string LocationsTitle { get; }

        void SetSelectedLocation(MutableLocation location);

        void OnCreate(ILocationsView view);
    }
}
