/*
 * Declares the presenter for editing a location and its property values. OnCreate receives the
 * view. Values are looked up by property id through TryGetLocationPropertyValue, turned into
 * display text by GetValueContainerDisplayValue, checked against the view by
 * ValidateMutableValueContainers, and stored through SaveMutableValueContainers.
 */
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IEditLocationPresenter
    {
        LocationPropertyViewModel[] Properties { get; }

        MutableLocation Location { get; }

        string LocationOwnerLabelText { get; }

        string SelectedLocationOwnerDisplayname { get; }

        void OnCreate(IEditLocationView view);

        bool TryGetLocationPropertyValue(string propertyId, out MutableValueContainer mutableValueContainer);

        void SaveMutableValueContainers();

        string GetValueContainerDisplayValue(IPropertyViewModel property,
            MutableValueContainer mutableValueContainer);

        bool ValidateMutableValueContainers(IEditLocationView view);

        void OnSelectedLocationIdUpdated();

        void ClearLocationsLoader();
    }
}
