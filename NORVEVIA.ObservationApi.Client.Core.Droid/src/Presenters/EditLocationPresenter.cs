/*
 * Backs the location properties editor, working through the shared locations loader, its property
 * values loader and the location owners loader. OnCreate records an analytics view, stores the
 * view, creates and initializes both loaders for the trial, sets the titles, and selects the
 * location when the view carries an id. OnSelectedLocationIdUpdated later repeats that selection:
 * it updates the loader, notifies the view and refreshes both titles.
 * ValidateMutableValueContainers reports value errors to the view, SaveMutableValueContainers
 * persists the values, and ClearLocationsLoader removes both loaders from the context.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class EditLocationPresenter : PresenterBase, IEditLocationPresenter
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private IEditLocationView _currentEditLocationView;
        /// <summary>
        /// Returns an empty array when any loader in the chain is missing, so the view can list
        /// properties without null checks.
        /// </summary>
        public LocationPropertyViewModel[] Properties => LocationPropertyValueLoader?.Properties ?? new LocationPropertyViewModel[0];
        private LocationsLoader LocationsLoader => ObservationApiContext?.LocationsLoader;
        private LocationOwnersLoader LocationOwnersLoader => ObservationApiContext?.LocationOwnersLoader;
        private LocationPropertyValuesLoader LocationPropertyValueLoader => LocationsLoader?.LocationPropertyValuesLoader;
        public MutableLocation Location => LocationsLoader?.SelectedLocation;

        private string EditLocationPropertiesTitle()
        {
            // Example: a location named "North" gives "Edit <location> properties for 'North'";
            // with none selected the text ends in a trailing space.
            string locationText = Location != null ? $"for '{Location.DisplayName}'" : string.Empty;
            return $"Edit {Translator.Translate(TranslatorConstants.Location)} properties {locationText}";
        }


        public string LocationOwnerLabelText { get { return Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Capitalized); } }
        public string SelectedLocationOwnerDisplayname
        {
            get
            {
                if (LocationsLoader.SelectedLocation?.LocationOwnerId == null)
                {
                    return "<none>";
                }

                string displayName = LocationOwnersLoader.LocationOwners?.FirstOrDefault(lo => lo.LocationOwnerId == LocationsLoader.SelectedLocation.LocationOwnerId)?.DisplayName;
                // A missing match throws rather than returning null, whether the owners are not
                // loaded or the id is not among them.
                if (displayName == null) { throw new ApplicationException("SelectedLocationOwnerDisplayname - Location owners not loaded"); }
                return displayName;
            }
        }


        public EditLocationPresenter(string contextId)
            : base(contextId)
        {
        }

        public void OnCreate(IEditLocationView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.EditLocation);
            Log.Info(m=>m("EditLocationPresenter - OnCreate for locationId {0}", view.LocationId));
            _currentEditLocationView = view;
            // Both loaders are created and initialized here, before UpdateSelectedLocation and the
            // property accessors use them.
            ObservationApiContext.CreateLocationsLoaderIfNotExits(view.TrialId);
            ObservationApiContext.CreateLocationOwnersLoaderIfNotExits(view.TrialId);
            LocationsLoader.InitializeIfNeeded(view.UserId, view.LocationOwnerId);
            LocationOwnersLoader.InitializeIfNeeded();
            view.SetTitle(Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Capitalized));
            view.SetWizardTitle(EditLocationPropertiesTitle());
            // Without an id the titles stay generic until OnSelectedLocationIdUpdated is called.
            if (!string.IsNullOrEmpty(view.LocationId))
            {
                UpdateSelectedLocation();
            }
        }

        public void OnSelectedLocationIdUpdated()
        {
            UpdateSelectedLocation();
        }

        private void UpdateSelectedLocation()
        {
            // The id is read from the view again here, so the view must already hold the new id
            // before OnSelectedLocationIdUpdated is called.
            LocationsLoader.SetSelectedLocationId(_currentEditLocationView.LocationId);
            // The view is notified only after the loader's selection has changed, so it reads the
            // new location's property values.
            _currentEditLocationView.OnLocationPropertyValuesLoaded();
            _currentEditLocationView.SetTitle(LocationsLoader.SelectedLocation?.DisplayName);
            _currentEditLocationView.SetWizardTitle(EditLocationPropertiesTitle());
        }

        public bool TryGetLocationPropertyValue(string propertyId, out MutableValueContainer mutableValueContainer)
        {
            mutableValueContainer = null;
            // When the property values loader is missing, the out value stays null and the result
            // is false.
            return LocationPropertyValueLoader?.TryGetLocationPropertyValue(propertyId, out mutableValueContainer) ?? false;
        }

        public void SaveMutableValueContainers()
        {
            LocationPropertyValueLoader.PersistLocationPropertyValues();
        }
        public void ClearLocationsLoader()
        {
            // Both loaders are removed, so a later OnCreate must create them again.
            ObservationApiContext.CleanupLocationsLoader();
            ObservationApiContext.CleanupLocationOwnersLoader();
        }

        public bool ValidateMutableValueContainers(IEditLocationView view)
        {
            // On errors the loader's combined message goes to the view and false is returned; true
            // means no value errors were found.
            if(LocationPropertyValueLoader.LocationHasValueErrors(out string errorMessage))
            {
                view.ShowErrorMesssage($"Error(s) in {Translator.Translate(TranslatorConstants.Location)} property values", errorMessage);
                return false;
            }

            return true;
        }
        
        public string GetValueContainerDisplayValue(IPropertyViewModel property, MutableValueContainer mutableValueContainer)
        {
            // Code table values show their looked-up display text, and if none is found the raw
            // code table value id is logged and shown; every other type uses the container's own
            // string form.
            if (property.PropertyTypeId == "codetablevalue")
            {
                if(LocationPropertyValueLoader.TryGetDisplayValueForCodeTableValueId(mutableValueContainer.ValueContainer.CodeTableValueId,  out string displayValue))
                {
                    return displayValue;
                }
                else
                {
                    Log.Info(m => m("GetValueContainerDisplayValue - Unable to find displayvlaue for codetablevalueid {0}", 
                        mutableValueContainer.ValueContainer.CodeTableValueId));
                    return mutableValueContainer.ValueContainer.CodeTableValueId;
                }
            }

            return mutableValueContainer.ValueContainer.ToValueString();
        }
    }
}
