/*
 * Turns sheets into editable MutableSheet objects and writes them back to the local database.
 * CreateMutableSheet either seeds a blank sheet dated today or loads the stored sheet's property
 * value group. SaveMutableSheet validates the edited object and then sends it to AddSheet for a
 * new sheet or to UpdateSheet for an existing one; both use one DbContext that is disposed when
 * saving ends. Adding checks the user's trial rights and expiration date, reuses or inserts a
 * property value group, and reports a duplicate by returning the id of the sheet it found. The
 * translator and the database factory both come from the context named by the id given to the
 * constructor.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Sheets
{
    using System;
    using System.Linq;

    using NORVEVIA.ObservationApi.Client.Core.Database;
    using NORVEVIA.ObservationApi.Client.Core.Logging;
    using NORVEVIA.ObservationApi.Client.Core.Models;
    using NORVEVIA.ObservationApi.Client.Core.Presenters;
    using NORVEVIA.ObservationApi.Client.Core.Translations;

    public class SheetFactory
    {
        /// <summary>
        /// Outcome of a save. Success is false after a validation or expiration error, where the
        /// out error message explains why, and also for a duplicate, where DidFindExistingSheet is
        /// true and DuplicateSheetId names the sheet that already exists.
        /// </summary>
        public class SaveMutableSheetResult
        {
            public bool Success { get; set; }
            
            public bool DidFindExistingSheet { get; set; }
            public string DuplicateSheetId { get; set; }
        }

        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly ObservationApiContextHolder _contextHolder;

        /// <summary>
        /// Throws an ApplicationException naming the first missing link in the holder, context and
        /// translator chain, rather than a NullReferenceException. It is virtual so a subclass can
        /// supply its own translator.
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

        public SheetFactory(string contextId)
        {
            _contextHolder = new ObservationApiContextHolder(contextId);
        }

        /// <summary>
        /// Returns a new DbContext on each call. The caller owns it and disposes it with using. It
        /// is virtual so a subclass can substitute the database.
        /// </summary>
        protected virtual DbContext CreateDbContext()
        {
            return _contextHolder.Context.DbContextFactory.Create();
        }

        /// <summary>
        /// Creates a MutableSheet, which can be edited in the UI.
        /// </summary>
        /// <param name="sheet">The sheet to load from the database or null (to create a new sheet).</param>
        /// <returns>New MutableSheet instance.</returns>
        public MutableSheet CreateMutableSheet(Sheet sheet)
        {
            // A null sheet means a new one: no database read happens, and both group dates start
            // as today.
            if (sheet == null)
            {
                Log.Info(m => m("CreateMutableSheet - Created MutableSheet for new sheet"));
                // DateTime.Today is local midnight. SpecifyKind only relabels it as UTC and does
                // not shift the clock value, so the local calendar date is kept.
                var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
                return new MutableSheet
                {
                    PropertyValueGroupStartDateTime = today,
                    PropertyValueGroupEndDateTime = today
                };
            }

            PropertyValueGroup propertyValueGroup;
            // The context is disposed before the MutableSheet is built, so the MutableSheet never
            // holds the connection.
            using (var ctx = CreateDbContext())
            {
                propertyValueGroup = ctx.Find<PropertyValueGroup>(pvg => pvg.PropertyValueGroupId == sheet.PropertyValueGroupId);
            }

            Log.Info(m => m("CreateMutableSheet - Created MutableSheet to edit sheet with id {0}", sheet.SheetId));
            
            return new MutableSheet(sheet, propertyValueGroup);
        }

        /// <summary>
        /// errorMessage has text only when validation or the trial expiration check fails. Missing
        /// trial rights, a missing trial location and failed inserts or updates throw instead of
        /// returning a result.
        /// </summary>
        public SaveMutableSheetResult SaveMutableSheet(MutableSheet mutableSheet, string userId, out string errorMessage)
        {
            errorMessage = String.Empty;

            if (!mutableSheet.Validate(Translator, out errorMessage))
            {
                var logmessage = "SaveMutableSheet - mutableSheet is invalid: " + errorMessage;
                Log.Info(m => m(logmessage));
                return new SaveMutableSheetResult
                {
                    Success = false
                };
            }

            // try to save changes (delete or insert/update sheet and property value group)
            using (var ctx = CreateDbContext())
            {
                // Returning from inside the using block still disposes the context once AddSheet
                // finishes.
                if (mutableSheet.CreateNewSheet)
                {
                    return AddSheet(ctx, mutableSheet, userId, out errorMessage);
                }
                
                // UpdateSheet reports failure by throwing, so reaching the result below means the
                // display name was written.
                UpdateSheet(ctx, mutableSheet);
            }
                
            return new SaveMutableSheetResult
            {
                Success = true
            };
        }

        /// <summary>
        /// The steps run in a fixed order: trial rights, expiration date, trial location, property
        /// value group, then the sheet row. The expiration check returns early before anything is
        /// written.
        /// </summary>
        protected virtual SaveMutableSheetResult AddSheet(DbContext ctx, MutableSheet mutableSheet, string userId, out string errorMessage)
        {
            errorMessage = String.Empty;
            
            // ensure we are allowed to add sheets
            var trialUser = ctx.Find<TrialUser>(t => t.TrialId == mutableSheet.TrialId && t.UserId == userId);
            // A missing TrialUser row counts the same as AllowAddSheets being false; both throw
            // rather than returning a message.
            if (trialUser == null || !trialUser.AllowAddSheets)
            {
                throw new ApplicationException("unable to add sheet: user '" + userId + "' is not allowed to add sheets for trial '" + mutableSheet.TrialId );
            }

            // No expiration date means no limit. Only the start date is compared: a start one day
            // after the expiration fails, and a start equal to it passes.
            if (trialUser.ExpirationDateTime != null)
            {
                if (mutableSheet.PropertyValueGroupStartDateTime.Value > trialUser.ExpirationDateTime.Value)
                {
                    errorMessage =
                        Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Capitalized) + " date (" +
                        mutableSheet.PropertyValueGroupStartDateTime.ToLocaleFormattedDateString(true) +
                        ") is after " + Translator.Translate(TranslatorConstants.Trial) +
                            " expiration date (" + trialUser.ExpirationDateTime.ToLocaleFormattedDateString(true) +
                            ").\nPlease select a " + Translator.Translate(TranslatorConstants.Sheet) +
                                " date equal to or before the " + Translator.Translate(TranslatorConstants.Trial) +
                                " expiration date";
                    return new SaveMutableSheetResult
                    {
                        Success = false
                    };        
                }
            }
            
            // ensure location exists in trial
            var trialLocation = ctx.Find<TrialLocation>(tl => tl.LocationId == mutableSheet.LocationId && tl.TrialId == mutableSheet.TrialId);
            if (trialLocation == null)
            {
                throw new ApplicationException("unable to add sheet: no TrialLocation found for trial '" + mutableSheet.TrialId + "' and location '" + mutableSheet.LocationId );
            }

            // try (1) to get existing property-value-group id or (2) insert new property value group
            var newPropertyValueGroup = new PropertyValueGroup
            {
                PropertyValueGroupId = Guid.NewGuid().ToString(),
                StartDateTime = mutableSheet.PropertyValueGroupStartDateTime,
                EndDateTime = mutableSheet.PropertyValueGroupEndDateTime,
                TrialId = mutableSheet.TrialId,
                LocationId = mutableSheet.LocationId,
                UserId = userId,
                Reference = null,
                IsNew = true
            };
            
            // The group built above is passed to the lookup. Its fresh GUID is used only if no
            // existing group id comes back and the group is inserted.
            string propertyValueGroupId;
            // When an id comes back, the existing group is reused. A sheet this user already has
            // on that group makes the save a duplicate; otherwise the new sheet is attached to the
            // existing group.
            if (ctx.TryGetPropertyValueGroupId(newPropertyValueGroup, out propertyValueGroupId))
            {
                string sheetId;
                if (ctx.TryGetSheetForPropertyValueGroup(propertyValueGroupId, userId, out sheetId))
                {
                    return new SaveMutableSheetResult
                    {
                        Success = false,
                        DidFindExistingSheet = true,
                        DuplicateSheetId = sheetId
                    };
                }
            }
            else
            {
                var count = ctx.InsertPropertyValueGroup(newPropertyValueGroup);
                // Exactly one inserted row is required. Any other count throws before a sheet is
                // written.
                if (count != 1)
                {
                    throw new ApplicationException("unable to insert property-value-group");
                }
                propertyValueGroupId = newPropertyValueGroup.PropertyValueGroupId;

                Log.Info(m => m("AddSheet - Added PropertyValueGroup with id: {0}", newPropertyValueGroup.PropertyValueGroupId));
            }

            // insert new sheet 
            var sheet = new Sheet
            {
                SheetId = mutableSheet.SheetId,
                TrialId = mutableSheet.TrialId,
                DisplayName = mutableSheet.DisplayName,
                LocationId = mutableSheet.LocationId,
                UserId = userId,
                PropertyValueGroupId = propertyValueGroupId,
                SynchronisationState = SheetSynchronisationState.None,
                IsNew = true
            };
            // The sheet keeps the id held by the MutableSheet, starts with synchronisation state
            // None and is flagged new. Exactly one inserted row counts as success.
            if (ctx.InsertSheet(sheet) != 1)
            {
                throw new ApplicationException("unable to insert sheet");
            }

            Log.Info(m => m("AddSheet - added sheet with id: {0}", mutableSheet.SheetId));
            return new SaveMutableSheetResult
            {
                Success = true
            };
        }

        /// <summary>
        /// Only the display name of a sheet still flagged IsNew can change; dates, location and
        /// trial stay as stored. A sheet that is missing or no longer new throws.
        /// </summary>
        protected virtual void UpdateSheet(DbContext ctx, MutableSheet mutableSheet)
        {
            // update sheet DisplayName
            // read existing sheet
            var existingSheet = ctx.Find<Sheet>(s => s.SheetId == mutableSheet.SheetId && s.IsNew);
            if (existingSheet == null)
            {
                throw new ApplicationException("Unable to update sheet; sheet with id '" + mutableSheet.SheetId + "' does not exist or is not new");
            }
            existingSheet.DisplayName = mutableSheet.DisplayName;
            ctx.Update(existingSheet, false);

            Log.Info(m => m("UpdateSheet - Updated sheet with id: {0} to  use DisplayName '{1}'", existingSheet.SheetId, existingSheet.DisplayName));
        }
    }
}
