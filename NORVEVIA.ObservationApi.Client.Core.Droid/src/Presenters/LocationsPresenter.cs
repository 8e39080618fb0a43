/*
 * Supplies a location picker. OnCreate decides whether the user may add locations to the view's
 * trial, makes sure the locations loader on ObservationApiContext exists and is initialized for
 * the view's user and location owner, and gives its list to the view. SetSelectedLocation stores
 * the chosen location in that same loader.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class LocationsPresenter : PresenterBase, ILocationsPresenter
    {
        public LocationsPresenter(string contextId) : base(contextId) {}

        private LocationsLoader LocationsLoader => ObservationApiContext.LocationsLoader;

        /// <summary>
        /// Set only in OnCreate and false until then.
        /// </summary>
        private bool _addLocationsAllowed;

        public bool AddLocationsAllowed => _addLocationsAllowed;

        public List<MutableLocation> Locations => LocationsLoader?.Locations;

        public string SelectedLocationId => LocationsLoader?.SelectedLocationId;

        public string LocationsTitle => "Select " + Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Default);

        public void OnCreate(ILocationsView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Locations);

            var trialId = view.TrialId;

            string userId;
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                userId = view.UserId;
                var trialUser = context.Find<TrialUser>(t => t.TrialId == trialId && t.UserId == userId);

                // Both the user's permission and the "locations.add" feature are required.
                this._addLocationsAllowed = trialUser.AllowAddLocations && context.IsFeatureSupported("locations.add");
            }
            
            // Reuses an existing loader, keeping its list and selection.
            ObservationApiContext.CreateLocationsLoaderIfNotExits(trialId);
            LocationsLoader.InitializeIfNeeded(
                view.UserId,
                view.LocationOwnerId
            );

            view.SetLocations(LocationsLoader.Locations);
        }

        public void SetSelectedLocation(MutableLocation location)
        {
            LocationsLoader.SetSelectedLocationId(location.LocationId);
        }
    }
}
