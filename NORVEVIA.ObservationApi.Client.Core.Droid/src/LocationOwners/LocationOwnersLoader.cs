/*
 * Keeps the list of location owners for one trial and tracks which one is selected, so a new owner
 * can join the list first and be written to the database later. InitializeIfNeeded loads the list
 * through LocationOwnerFactory. CreateNewMutableLocationOwner and AddAndSelectMutableLocationOwner
 * put an unsaved owner into the list and select it. PersistSelectedLocationOwnerIfNeeded then
 * saves it and swaps the list entry for the stored version. The selection is kept as an id, not a
 * reference, so it survives that swap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.LocationOwners
{
    public class LocationOwnersLoader
    {
        private readonly ObservationApiContextHolder _contextHolder;
        private string _trialId;
        /// <summary>
        /// Null until loaded; AddAndSelectMutableLocationOwner adds to it directly, so it must be
        /// loaded first.
        /// </summary>
        private List<MutableLocationOwner> _locationOwners;
        private LocationOwnerFactory _locationOwnerFactory;

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private ObservationApiContext Context
        {
            get { return _contextHolder.Context; }
        }

        public List<MutableLocationOwner> LocationOwners
        {
            get { return _locationOwners; }
        }

        public string TrialId
        {
            get { return _trialId; }
        }

        public string SelectedLocationOwnerId { get; set; }

        /// <summary>
        /// Looks the id up in the current list; returns null when nothing is selected, the list is
        /// not loaded, or no entry has that id.
        /// </summary>
        public MutableLocationOwner SelectedLocationOwner
        {
            get
            {
                if (SelectedLocationOwnerId != null) 
                    return _locationOwners?.FirstOrDefault(lo => lo.LocationOwnerId == SelectedLocationOwnerId);
                return null;
            }
        }

        public LocationOwnersLoader(string contextId, string trialId)
        {
            _trialId = trialId ?? throw new ArgumentNullException(nameof(trialId));
            _contextHolder = new ObservationApiContextHolder(contextId);
            _locationOwnerFactory = new LocationOwnerFactory(contextId);
        }

        protected virtual DbContext CreateDbContext()
        {
            return _contextHolder.Context.DbContextFactory.Create();
        }


        /// <summary>
        /// An empty list also counts as not loaded, so a trial with no owners is queried again on
        /// every call.
        /// </summary>
        public void InitializeIfNeeded()
        {
            if (_locationOwners == null || _locationOwners.Count == 0)
            {
                LoadLocationOwners();
            }
        }

        private void LoadLocationOwners()
        {
            using (DbContext ctx = CreateDbContext())
            {
                _locationOwners = ctx.GetLocationOwnersForTrial(_trialId)
                    .Select(lo => _locationOwnerFactory.CreateMutableLocationOwner(lo)).ToList();
            }
        }

        public MutableLocationOwner CreateNewMutableLocationOwner()
        {
            // The new owner gets a generated id and this loader's trial, so it passes the trial
            // check in AddAndSelectMutableLocationOwner.
            MutableLocationOwner mlo = _locationOwnerFactory.CreateMutableLocationOwner();
            mlo.TrialId = _trialId;
            return mlo;
        }


        /// <summary>
        /// Returns true when there is nothing to save; false comes only from validation in
        /// SaveMutableLocationOwner, and other failures throw.
        /// </summary>
        public bool PersistSelectedLocationOwnerIfNeeded(string userId, out string errorMessage)
        {
            MutableLocationOwner selectedLocationOwner = SelectedLocationOwner;
            errorMessage = string.Empty;
            if (selectedLocationOwner == null)
            {
                Log.Info(m => m("PersistSelectedLocationOwnerIfNeeded - No locationowner selected, skipping persist actions"));
                return true;
            }
            if (selectedLocationOwner.CreatesNewLocationOwner)
            {
                Log.Info(m => m("PersistSelectedLocationOwnerIfNeeded - trying to persist location owner to database"));
                if (!_locationOwnerFactory.SaveMutableLocationOwner(selectedLocationOwner, userId, out errorMessage))
                    return false;
                using (DbContext ctx = CreateDbContext())
                {
                    // After saving, the stored owner is read back and replaces the unsaved entry,
                    // so that entry no longer reports CreatesNewLocationOwner and a second call
                    // skips saving.
                    LocationOwner locationOwner = ctx.GetLocationOwners(new[] { selectedLocationOwner.LocationOwnerId }).FirstOrDefault();
                    int index = _locationOwners.IndexOf(selectedLocationOwner);
                    if (locationOwner != null && index >= 0)
                        _locationOwners[index] = _locationOwnerFactory.CreateMutableLocationOwner(locationOwner);
                }
            }
            else
            {
                Log.Info(m => m("PersistSelectedLocationOwnerIfNeeded - persist not needed. SelectedLocationOwner is already persisted"));
            }

            return true;
        }

        /// <summary>
        /// Only adds to the in-memory list and selects the owner; nothing is written until
        /// PersistSelectedLocationOwnerIfNeeded runs.
        /// </summary>
        public bool AddAndSelectMutableLocationOwner(MutableLocationOwner mutableLocationOwner, out string errorMessage)
        {
            if (!mutableLocationOwner.Validate(Context.Translator, out errorMessage))
            {
                var logmessage = "AddAndSelectMutableLocationOwner - mutableLocationOwner is invalid: " + errorMessage;
                Log.Info(m => m(logmessage));
                return false;
            }
            
            // Rejects an owner whose TrialId differs from this loader's; such an owner is neither
            // added nor selected, and the message asks the user to start again.
            if (mutableLocationOwner.TrialId != TrialId)
            {
                errorMessage = Context.Translator.Translate(TranslatorConstants.Trial, TranslationOutputStyle.Uppercase) +
                               " has changed.\nPlease cancel 'add " + Context.Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default) +
                               "' and start again";

                var logmessage = "AddAndSelectMutableLocationOwner - mutableLocationOwner is invalid: " + errorMessage;
                Log.Info(m => m(logmessage));
                return false;
            }
            
            _locationOwners.Add(mutableLocationOwner);
            SelectedLocationOwnerId = mutableLocationOwner.LocationOwnerId;

            return true;
        }
    }
}
