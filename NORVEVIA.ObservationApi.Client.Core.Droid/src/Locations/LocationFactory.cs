/*
 * Turns stored Location rows into editable MutableLocation wrappers and writes them back.
 * SaveMutableLocation first asks the backend whether adding locations is supported. It then
 * validates with the context's Translator, and only after that opens a second DbContext to insert
 * a new location (AddLocation) or change an existing one (UpdateLocation). Every DbContext comes
 * from CreateDbContext, so a subclass can replace the database. Rule failures during a save throw
 * ApplicationException, while validation failures return false with a message.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Locations
{
    public class LocationFactory
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resolves the shared ObservationApiContext for the constructor's id; it supplies both the
        /// DbContextFactory and the Translator.
        /// </summary>
        private readonly ObservationApiContextHolder _contextHolder;

        public LocationFactory(string contextId)
        {
            _contextHolder = new ObservationApiContextHolder(contextId);
        }

        /// <summary>
        /// Opens a fresh DbContext on each call; callers wrap it in using, so each context lives
        /// for one step only.
        /// </summary>
        protected virtual DbContext CreateDbContext()
        {
            return _contextHolder.Context.DbContextFactory.Create();
        }

        /// <summary>
        /// With no argument the result stands for a brand-new location with a fresh id; with a
        /// stored row the wrapper's edit rights follow Location.IsNew.
        /// </summary>
        public MutableLocation CreateMutableLocation(Location location = null)
        {
            if (location == null)
            {
                Log.Info(m => m("CreateMutableLocation - Created MutableLocation for new location"));
                return new MutableLocation();
            }

            Log.Info(m => m("CreateMutableLocation - Created MutableLocation to edit location with id {0}", location.LocationId));
            return new MutableLocation(location);
        }

        /// <summary>
        /// Returns false with errorMessage set when validation fails, and true with an empty
        /// message after an insert or update; missing backend support, missing permission or a
        /// failed write throw instead.
        /// </summary>
        public bool SaveMutableLocation(MutableLocation mutableLocation, string userId, out string errorMessage)
        
        {
            // This context serves only the feature check and is disposed before validation, so an
            // unsupported backend throws even for input that would also fail validation.
            using (var context = CreateDbContext())
            {
                if (!context.IsFeatureSupported("locations.add"))
                {
                    throw new ApplicationException("Add locations is not supported by backend!");
                }
            }

            if (!mutableLocation.Validate(Translator, out errorMessage))
            {
                var logmessage = "SaveMutableLocation - mutableLocation is invalid: " + errorMessage;
                Log.Info(m => m(logmessage));
                return false;
            }
            using (var context = CreateDbContext())
            {
                // CreatesNewLocation is fixed when the MutableLocation is built: the parameterless
                // constructor leads to an insert, a wrapped stored row to an update.
                if (mutableLocation.CreatesNewLocation)
                {
                    AddLocation(context, mutableLocation, userId);
                }
                else
                {
                    UpdateLocation(context, mutableLocation);
                }
            }

            errorMessage = string.Empty;
            return true;
        }



        /// <summary>
        /// The user needs a TrialUser row for this trial with AllowAddLocations set before anything
        /// is written.
        /// </summary>
        private void AddLocation(DbContext ctx, MutableLocation mutableLocation, string userId)
        {
            var trialUser = ctx.Find<TrialUser>(t => t.TrialId == mutableLocation.TrialId && t.UserId == userId);
            if (trialUser == null || !trialUser.AllowAddLocations)
            {
                throw new ApplicationException("User is not allowed to add locations for trial with id " + mutableLocation.TrialId);
            }

            var trialLocationOwner = ctx.Find<TrialLocationOwner>(tl => tl.LocationOwnerId == mutableLocation.LocationOwnerId && tl.TrialId == mutableLocation.TrialId);
            // The owner is optional: with an empty LocationOwnerId the lookup result is ignored,
            // but a given owner must already be linked to the trial.
            if (!string.IsNullOrEmpty(mutableLocation.LocationOwnerId) && trialLocationOwner == null)
            {
                throw new ApplicationException("unable to add location: no TrialLocationOwner found for trial '" + mutableLocation.TrialId + "' and location owner '" + mutableLocation.LocationOwnerId);
            }

            // New rows are marked IsNew, which is what later lets UpdateLocation find them and
            // MutableLocation edit them.
            var newLocation = new Location
            {
                LocationId = mutableLocation.LocationId,
                LocationOwnerId = mutableLocation.LocationOwnerId,
                IsNew = true,
                DisplayName = mutableLocation.DisplayName,
                Description = mutableLocation.Description
            };
            var rowsaffected = ctx.InsertLocation(newLocation, mutableLocation.TrialId);
            // Any count other than exactly two affected rows is treated as a failed insert.
            if (rowsaffected != 2)
            {
                throw new ApplicationException("unable to insert location");
            }

            Log.Info(m => m("AddLocation - added location with id: {0}", mutableLocation.LocationId));
        }

        /// <summary>
        /// Only rows still marked IsNew are found, so a location that is no longer new throws as if
        /// missing; only DisplayName and Description are copied.
        /// </summary>
        private void UpdateLocation(DbContext ctx, MutableLocation mutableLocation)
        {
            var existingLocation = ctx.Find<Location>(s => s.LocationId == mutableLocation.LocationId && s.IsNew);
            if (existingLocation == null)
            {
                throw new ApplicationException("Unable to update location; location with id '" + mutableLocation.LocationId + "' does not exist or is not new");
            }
            existingLocation.DisplayName = mutableLocation.DisplayName;
            existingLocation.Description = mutableLocation.Description;
            ctx.Update(existingLocation, false);

            Log.Info(m => m("UpdateLocation - Updated location with id: {0}", existingLocation.LocationId));
        }


        /// <summary>
        /// Walks holder, context and Translator in turn and throws an ApplicationException naming
        /// the first missing link.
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
