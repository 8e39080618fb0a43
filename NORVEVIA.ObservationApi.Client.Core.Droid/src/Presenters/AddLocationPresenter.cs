/*
 * Backs the add-location screen: on create it records an analytics view, keeps the view and shows
 * the selected location owner's name. AddLocation builds a new location from the loader, sets its
 * trimmed name from the view and asks the loader to add and select it. On failure the view shows
 * the loader's message; on success the view closes with the new id. OnCreate must run before
 * AddLocation, which uses the stored view.
 */
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class AddLocationPresenter : PresenterBase, IAddLocationPresenter
    {
        private IAddLocationView _currentAddLocationView;
        private LocationsLoader LocationsLoader => ObservationApiContext.LocationsLoader;
        public string LocationOwnerText => Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Capitalized);
        public string LocationNameText => $"{Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Capitalized) } name";
        public string AddLocationTitle => $"Add {Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Default) }";
        public AddLocationPresenter(string contextId)
            : base(contextId)
        {
        }

        public void OnCreate(IAddLocationView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.AddLocation);
            _currentAddLocationView = view;
            // Null-conditional access passes null to the view when there is no owners loader or no
            // selected owner.
            view.SetLocationOwnerName(ObservationApiContext.LocationOwnersLoader?.SelectedLocationOwner?.DisplayName);
        }

        public void AddLocation()
        {
            MutableLocation location = LocationsLoader.CreateNewMutableLocation();
            // Trimming means " Field A " is submitted as "Field A".
            location.DisplayName = _currentAddLocationView.LocationDisplayName.Trim();
            if (!LocationsLoader.AddAndSelectMutableLocation(location, out string validationMessage))
            {
                _currentAddLocationView.ShowErrorMessage($"Unable to add {Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Default)}", validationMessage);
                return;
            }
            // The id is read from the same location object the loader accepted, after the add has
            // succeeded.
            _currentAddLocationView.Close(location.LocationId);
        }
    }
}
