/*
 * Keeps the in-memory list of locations for one trial, optionally narrowed to one location owner,
 * along with the user's current selection and its property values. InitializeIfNeeded loads the
 * list. SetSelectedLocationId picks an entry and builds a LocationPropertyValuesLoader for it.
 * PersistSelectedLocationAndValues saves a new location through LocationFactory and then saves the
 * property values. Locations made with CreateNewMutableLocation and added with
 * AddAndSelectMutableLocation live only in the list until they are persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Locations
{
    public class LocationsLoader
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly ObservationApiContextHolder _contextHolder;

        private string _trialId;

        private List<MutableLocation> _locations;
        private string _locationOwnerId;
        private string _selectedLocationId;
        private string _userId;

        private LocationFactory _locationFactory;

        private LocationPropertyValuesLoader _locationPropertyValuesLoader;

        private ObservationApiContext Context => _contextHolder.Context;
        public List<MutableLocation> Locations => _locations;
        public string TrialId => _trialId;

        public string SelectedLocationId => _selectedLocationId;

        /// <summary>
        /// Looked up by id on every read, so it still finds the entry after
        /// PersistSelectedLocationAndValues swaps it for a reloaded copy; null when nothing is
        /// selected or the list is not loaded.
        /// </summary>
        public MutableLocation SelectedLocation => SelectedLocationId == null ? null : _locations?.FirstOrDefault(l => l.LocationId == SelectedLocationId);

        public LocationPropertyValuesLoader LocationPropertyValuesLoader => _locationPropertyValuesLoader;

        public LocationsLoader(string contextId, string trialId)
        {
            _trialId = trialId ?? throw new ArgumentNullException(nameof(trialId));
            _contextHolder = new ObservationApiContextHolder(contextId);

            _locationFactory = new LocationFactory(contextId);
        }

        protected virtual DbContext CreateDbContext()
        {
            return _contextHolder.Context.DbContextFactory.Create();
        }

        /// <summary>
        /// The user id is stored on every call, even when the list is kept. A reload happens when
        /// the list is missing or empty or the owner filter differs: two calls with owner "A" load
        /// once, and a later call with no owner reloads every location of the trial.
        /// </summary>
        public void InitializeIfNeeded(string userId, string locationOwnerId = null)
        {
            _userId = userId;
            if (_locations != null && _locations.Count != 0 && _locationOwnerId == locationOwnerId)
            {
                // no need to (re)load
                return;
            }

            _locationOwnerId = locationOwnerId;
            LoadLocations();
        }

        private void LoadLocations()
        {
            using (var context = CreateDbContext())
            {
                IEnumerable<Location> locationsForTrialAccessible = context.GetLocationsForTrial(_trialId);

                // A null or empty owner means no filtering; each remaining row is wrapped as an
                // existing, non-creating MutableLocation.
                if (!string.IsNullOrEmpty(_locationOwnerId))
                {
                    locationsForTrialAccessible = locationsForTrialAccessible.Where(l => l.LocationOwnerId == _locationOwnerId);
                }
                _locations = locationsForTrialAccessible.Select(l => _locationFactory.CreateMutableLocation(l)).ToList();
            }
        }

        /// <summary>
        /// The list must be loaded first. An empty id clears the selection and its values loader;
        /// the same id again keeps the current loader and its values; an id not in the list leaves
        /// the previous selection in place.
        /// </summary>
        public void SetSelectedLocationId(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                _selectedLocationId = null;
                _locationPropertyValuesLoader = null;
                return;
            }

            if (_selectedLocationId == locationId)
            {
                return;
            }

            if (_locations.Any(l => l.LocationId == locationId))
            {
                _selectedLocationId = locationId;
                _locationPropertyValuesLoader = new LocationPropertyValuesLoader(_contextHolder.ContextId, _userId, _trialId, locationId);
                _locationPropertyValuesLoader.Initialize();
            }
        }

        /// <summary>
        /// Checks run in order: a selection must exist, its property values must be free of errors,
        /// and a new location must save; the first failure returns false with its message.
        /// </summary>
        public bool PersistSelectedLocationAndValues(out string errorMessage)
        {
            var location = SelectedLocation;
            if (location == null)
            {
                errorMessage = "Select a " + _contextHolder.Context.Translator.Translate(TranslatorConstants.Location) + " first";
                return false;
            }
            if (_locationPropertyValuesLoader != null && _locationPropertyValuesLoader.LocationHasValueErrors(out errorMessage))
            {
                return false;
            }
            if (location.CreatesNewLocation) // true if new, only save location if its new
            {
                if (!_locationFactory.SaveMutableLocation(location, _userId, out errorMessage))
                {
                    return false;
                }
                // The list entry is replaced by a wrapper of the stored row, whose
                // CreatesNewLocation is false, so a second call does not insert the same location
                // again.
                using (DbContext ctx = CreateDbContext())
                {
                    Location storedLocation = ctx.Find<Location>(l => l.LocationId == location.LocationId);
                    int index = _locations.IndexOf(location);
                    if (storedLocation != null && index >= 0)
                        _locations[index] = _locationFactory.CreateMutableLocation(storedLocation);
                }
            }
            _locationPropertyValuesLoader.PersistLocationPropertyValues(); // PropertyValueDates are also saved
            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Trial and owner come from the loader's current state; the setters allow this only
        /// because the object creates a new location.
        /// </summary>
        public MutableLocation CreateNewMutableLocation()
        {
            var mutableLocation = _locationFactory.CreateMutableLocation();
            mutableLocation.TrialId = _trialId;
            mutableLocation.LocationOwnerId = _locationOwnerId;
            return mutableLocation;
        }

        public bool AddAndSelectMutableLocation(MutableLocation mutableLocation, out string errorMessage)
        {
            if (!mutableLocation.Validate(Context.Translator, out errorMessage))
            {
                string logmessage = ("SaveMutableLocation - mutableLocation is invalid: " + errorMessage);
                Log.Info(m => m(logmessage));
                return false;
            }

            // Detects a trial or owner filter that changed between CreateNewMutableLocation and
            // this call.
            if (mutableLocation.TrialId != TrialId || mutableLocation.LocationOwnerId != _locationOwnerId)
            {
                errorMessage =
                    $"{Context.Translator.Translate(TranslatorConstants.Trial, TranslationOutputStyle.Uppercase)} or {Context.Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Default)} changed." +
                    $"\nPlease cancel 'add {Context.Translator.Translate(TranslatorConstants.Sheet)}' and start again";
                var logmessage ="SaveMutableLocation - mutableLocation is invalid: " + errorMessage;
                Log.Info(m => m(logmessage));
                return false;
            }

            // Only the in-memory list grows; nothing is stored until
            // PersistSelectedLocationAndValues, and selecting the entry builds its property values
            // loader.
            _locations.Add(mutableLocation);
            SetSelectedLocationId(mutableLocation.LocationId);
            return true;

        }
    }
}
