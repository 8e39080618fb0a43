/*
 * Backs the location owner picker for one trial. OnCreate records an analytics view and stores the
 * trial id. It then reads the user's trial permissions and the service feature flag to decide
 * whether adding owners is allowed. Last, it creates and initializes the owners loader and hands
 * its list to the view. A selection is written straight to the loader, so anything reading the
 * loader's selected owner sees it.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class LocationOwnersPresenter : PresenterBase, ILocationOwnersPresenter
    {
        private LocationOwnersLoader LocationOwnersLoader => ObservationApiContext.LocationOwnersLoader;
        private string _trialId;
        public string SelectedLocationOwnerId => LocationOwnersLoader?.SelectedLocationOwnerId;
        public List<MutableLocationOwner> LocationOwners => LocationOwnersLoader.LocationOwners;
        public string LocationOwnersTitle => Translator.Translate(TranslatorConstants.LocationOwners, TranslationOutputStyle.Capitalized);
        /// <summary>
        /// Set only in OnCreate, so it reads false until then.
        /// </summary>
        public bool AddLocationOwnersAllowed => _addLocationOwnersAllowed;
        private bool _addLocationOwnersAllowed;

        public LocationOwnersPresenter(string contextId)
            : base(contextId)
        {
        }

        public void OnCreate(ILocationOwnersView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.LocationOwners);
            _trialId = view.TrialId;
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                string userId = view.UserId;
                TrialUser trialUserPermissions = dbContext.Find<TrialUser>(t => t.TrialId == _trialId && t.UserId == userId);
                // Adding owners needs all three: permission to add locations, permission to add
                // location owners, and the locations.add feature on the service.
                _addLocationOwnersAllowed = trialUserPermissions.AllowAddLocations && trialUserPermissions.AllowAddLocationOwners 
                    && dbContext.IsFeatureSupported("locations.add");
                
            }

            // The owners loader is created and initialized only after the permission read, and
            // before the list is handed to the view.
            ObservationApiContext.CreateLocationOwnersLoaderIfNotExits(_trialId);
            LocationOwnersLoader.InitializeIfNeeded();
            view.SetLocationOwners(LocationOwnersLoader.LocationOwners);
        }

        public void SetSelectedLocationOwner(MutableLocationOwner locationOwner)
        {
            // Passing null clears the selection.
            LocationOwnersLoader.SelectedLocationOwnerId = locationOwner?.LocationOwnerId;
        }
    }
}
