/*
 * The presenter reads the trial and user ids and sends back a list of location owners.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ILocationOwnersView
    {
        string TrialId { get; }
        string UserId { get; }

        void SetLocationOwners(List<MutableLocationOwner> locationOwners);
    }
}
