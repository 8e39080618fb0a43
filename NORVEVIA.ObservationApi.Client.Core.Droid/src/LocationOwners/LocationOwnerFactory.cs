/*
 * Creates editable wrappers around location owners and writes them back to the database.
 * CreateMutableLocationOwner wraps either nothing (a new owner) or a stored owner.
 * SaveMutableLocationOwner checks backend support, validates the wrapper with the context's
 * Translator, then hands it to AddLocationOwner for new owners or UpdateLocationOwner for existing
 * ones. Each database step opens its own DbContext from the context holder and disposes it when
 * that step ends.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.LocationOwners
{
    public class LocationOwnerFactory
    {
        /// <summary>
        /// Resolved from the context id; it supplies both the DbContext factory and the Translator
        /// used for validation messages.
        /// </summary>
        private readonly ObservationApiContextHolder _contextHolder;
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public LocationOwnerFactory(string contextId)
        {
            _contextHolder = new ObservationApiContextHolder(contextId);
        }

        /// <summary>
        /// Virtual so a subclass can supply a different context; each call returns a fresh context
        /// that the caller must dispose.
        /// </summary>
        protected virtual DbContext CreateDbContext()
        {
            return _contextHolder.Context.DbContextFactory.Create();
        }

        /// <summary>
        /// With no argument the result creates a new owner with a generated id; otherwise it wraps
        /// the given owner, and whether it can be edited follows that owner's IsNew flag.
        /// </summary>
        public MutableLocationOwner CreateMutableLocationOwner(LocationOwner locationOwner = null)
        {
            if (locationOwner == null)
            {
                Log.Info(m => m("CreateMutableLocationOwner - Created MutableLocationOwner for new location ower"));
                return new MutableLocationOwner();
            }

            Log.Info(m => m("CreateMutableLocationOwner - Created MutableLocationOwner to edit location owner with id {0}", locationOwner.LocationOwnerId));
            return new MutableLocationOwner(locationOwner);
        }
        
        /// <summary>
        /// Returns false with a message only when validation fails; backend, permission and
        /// database problems throw instead. On success errorMessage is empty.
        /// </summary>
        public bool SaveMutableLocationOwner(MutableLocationOwner mutableLocationOwner, string userId, out string errorMessage)
        {
            // The feature check runs before validation, so an unsupported backend throws even for
            // input that would have failed validation.
            using (var ctx = CreateDbContext())
            {
                if (!ctx.IsFeatureSupported("locations.add"))
                {
                    throw new ApplicationException("Add locations is not supported by backend! Add locations has to be supported to add location owners");
                }
            }
            if (!mutableLocationOwner.Validate(Translator, out errorMessage))
            {
                var logmessage = "SaveMutableLocationOwner - mutableLocationOwner is invalid: " + errorMessage;
                Log.Info(m => m(logmessage));
                return false;
            }
            
            using (DbContext ctx = CreateDbContext())
            {
                if (mutableLocationOwner.CreatesNewLocationOwner)
                {
                    AddLocationOwner(ctx, mutableLocationOwner, userId);
                }
                else
                {
                    UpdateLocationOwner(ctx, mutableLocationOwner);
                }
            }

            errorMessage = string.Empty;
            return true;
        }

        private void AddLocationOwner(DbContext ctx, MutableLocationOwner mutableLocationOwner, string userId)
        {
            // Adding needs a TrialUser row for this trial and user with both add flags set; a
            // missing row counts as not allowed.
            TrialUser trialUser = ctx.Find<TrialUser>(t => t.TrialId == mutableLocationOwner.TrialId && t.UserId == userId);
            if (trialUser == null || !trialUser.AllowAddLocations || !trialUser.AllowAddLocationOwners)
            {
                throw new ApplicationException($"User is not allowed to add locations or location owners for trial with id {mutableLocationOwner.TrialId}");
            }
            LocationOwner locationowner = new LocationOwner()
            {
                LocationOwnerId = mutableLocationOwner.LocationOwnerId,
                IsNew = true,
                DisplayName = mutableLocationOwner.DisplayName
            };
            // The insert must report exactly two affected rows; any other count, including zero,
            // throws, and the add is not logged.
            int nrOfItemsAffected = ctx.InsertLocationOwner(locationowner, mutableLocationOwner.TrialId);
            if(nrOfItemsAffected != 2)
            {
                throw new ApplicationException($"unable to insert location owner - Unexpected nr of rows affected: {nrOfItemsAffected}");
            }
            Log.Info(m => m("AddLocationOwner - added location owner with id: {0}", mutableLocationOwner.LocationOwnerId));
        }

        private void UpdateLocationOwner(DbContext ctx, MutableLocationOwner mutableLocationOwner)
        {
            // Only owners still flagged IsNew can be updated; IsNew is part of the lookup, so a
            // stored owner that is not new is treated like a missing one.
            var existingLocationOwner =
                ctx.Find<LocationOwner>(s => s.LocationOwnerId == mutableLocationOwner.LocationOwnerId && s.IsNew);
            if (existingLocationOwner == null)
            {
                throw new ApplicationException($"Unable to update location owner; location owner with id '{mutableLocationOwner.LocationOwnerId}' does not exist or is not new");
            }
            
            // Only DisplayName is copied; the id and trial of the stored owner stay as they are.
            existingLocationOwner.DisplayName = mutableLocationOwner.DisplayName;
            ctx.Update(existingLocationOwner, false);

            Log.Info(m => m("UpdateLocationOwner - Updated location owner with id: {0}", existingLocationOwner.LocationOwnerId));
        }

        /// <summary>
        /// Checks each link of the chain separately so the exception names the part that is null.
        /// </summary>
        protected virtual Translator Translator
        {
            get
            {
                if (_contextHolder == null)
                {
                    throw new ApplicationException("_contextHolder not set");
                }
                if (_contextHolder.Context == null)
                {
                    throw new ApplicationException("_contextHolder.Context not set");
                }
                if (_contextHolder.Context.Translator == null)
                {
                    throw new ApplicationException("_contextHolder.Context.Translator not set");
                }
                return _contextHolder.Context.Translator;
            }
        }
    }
}
