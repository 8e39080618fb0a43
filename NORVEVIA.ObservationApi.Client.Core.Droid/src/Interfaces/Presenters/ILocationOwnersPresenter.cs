/*
 * Declares the presenter for choosing a location owner. It exposes the owner list, the selected
 * owner id, a title and whether adding owners is allowed. The selection is set by passing a
 * MutableLocationOwner object but is exposed as an id.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Sheets;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ILocationOwnersPresenter
    {
        bool AddLocationOwnersAllowed { get; }

        List<MutableLocationOwner> LocationOwners { get; }

        string SelectedLocationOwnerId { get; }

        string LocationOwnersTitle { get; }

        void SetSelectedLocationOwner(MutableLocationOwner locationOwner);

        void OnCreate(ILocationOwnersView view);
    }
}
