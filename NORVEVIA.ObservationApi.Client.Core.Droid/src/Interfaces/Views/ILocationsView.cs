/*
 * The presenter reads the trial, owner and user ids and sends back a list of locations.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Locations;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ILocationsView
    {
        string TrialId { get; }
        string LocationOwnerId { get; }
        string UserId { get; }

        void SetLocations(List<MutableLocation> locations);
    }
}
