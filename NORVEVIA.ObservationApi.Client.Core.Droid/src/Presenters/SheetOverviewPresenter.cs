/*
 * Presents the current user's sheets from the local database to an overview view and handles sync,
 * delete and database-reset actions from that screen. OnResume and the post-sync update ask the
 * view to load in the background. They pass InitializeAdditionalData, which caches trials,
 * locations and location owners, ahead of InitializeSheets, which reads those caches.
 * InitializeSheets loads the sheets, sets the add and edit permission flags, and either groups the
 * sheets by location or puts them in one list. AfterSheetsLoaded then pushes the result to the
 * view. The cached arrays and the context's SheetIsChangedMap of per-sheet local-change flags are
 * shared by the display and change-check methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using System.Linq.Expressions;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class SheetOverviewPresenter : SynchronizePresenter, ISheetOverviewPresenter
    {
        #region Public members

        //shown to inform the user that there are no trials selected
        public string NoTrialSelectedMessage =>
           _activeSheetOverviewView?.ShowSheetsGroupedByLocation != true
               ? "No " + Translator.Translate(TranslatorConstants.Sheets) + "\nPlease synchronize first"
               : "No " + Translator.Translate(TranslatorConstants.Trial) + " selected";

        //shown to inform the user that this trial has no observation rounds
        public string NoSheetsMessage => "No " + Translator.Translate(TranslatorConstants.Sheets);

        /// <summary>
        /// The sheet, group and trial properties expose cached arrays and lists, so they reflect
        /// the last completed load and are not re-queried on access.
        /// </summary>
        public Sheet[] Sheets => _sheets;
        /// <summary>
        /// This is null until InitializeSheets first runs, because _groupedSheets has no
        /// initializer.
        /// </summary>
        public List<SheetGroup> LocationsWithSheets => _groupedSheets;
        public TrialViewModel[] Trials => _trialViewModels;
        public string SheetDetailsText => Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Capitalized) + " details";
        public string DeleteSheetText => $"Delete {Translator.Translate(TranslatorConstants.Sheet)}";
        public string SheetText => Translator.Translate(TranslatorConstants.Sheet);

        /// <summary>
        /// The add button is shown only when this flag and AddSheetsAllowedForTrial are both true.
        /// </summary>
        public bool AddSheetsAllowed => _addSheetsAllowed;

        public bool AddSheetsAllowedForTrial => _addSheetsAllowedForTrial;

        public bool EditLocationsAllowed => _editLocationsAllowed;

        protected ISheetOverviewView ActiveSheetOverviewView
        {
            get
            {
                return _activeSheetOverviewView;
            }
            set
            {
                _activeSheetOverviewView = value;
            }
        }

        #endregion

        #region Private members

        private readonly static ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Empty arrays instead of null let lookups made before the first load return no match,
        /// where a null array would make GetTrial and GetLocation throw.
        /// </summary>
        private Sheet[] _sheets = new Sheet[0];
        private TrialViewModel[] _trialViewModels = new TrialViewModel[0];
        private Location[] _locations = new Location[0];
        private LocationOwner[] _locationOwners = new LocationOwner[0];
        private ISheetOverviewView _activeSheetOverviewView;
        private bool _addSheetsAllowed;
        private bool _addSheetsAllowedForTrial;
        private bool _editLocationsAllowed;
        /// <summary>
        /// InitializeSheets replaces this with a fresh list on every load, and
        /// CreateSheetGroupsByLocationIfNeeded fills it.
        /// </summary>
        private List<SheetGroup> _groupedSheets;
        /// <summary>
        /// This stays null until InitializePropertyValueGroups runs, and GetPropertyValueGroup
        /// returns null until then.
        /// </summary>
        private List<PropertyValueGroup> _propertyValueGroups;

        #endregion

        #region constructors and destructors

        public SheetOverviewPresenter(string contextId) : base(contextId)
        {
            Log.Debug(m => m("SheetOverviewPresenter"));
        }

        #endregion

        /// <summary>
        /// A null value means the overview is not filtered by a trial, either because the view has
        /// no filter or because there is no active view. The trial-dependent branches below key off
        /// this.
        /// </summary>
        private string TrialId => ActiveSheetOverviewView?.TrialId;

        #region View lifetime handlers

        public void OnResume(ISheetOverviewView view)
        {
            Log.Debug(m => m("OnResume"));

            // The view must be stored before loading starts, because every loader and
            // AfterSheetsLoaded read the user, trial filter and grouping mode from it.
            ActiveSheetOverviewView = view;

            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Sheets);

            // The button starts hidden and AfterSheetsLoaded sets its real visibility once the
            // permission flags are known.
            view.SetAddSheetButtonVisible(false);

            // The trial, location and owner caches are loaded ahead of the sheets because
            // InitializeSheets resolves the trial filter and location groups from them.
            view.LoadSheetsInBackground(null,
                AfterSheetsLoaded,
                InitializeAdditionalData,
                InitializeSheets);
        }

        #endregion

        private void EnsureActiveSheetOverviewViewIsNotNull()
        {
            if (ActiveSheetOverviewView == null)
            {
                throw new ApplicationException("active view is not set");
            }
        }

        #region Menu bar items
        
        public string SynchronizeMenuOptionText => "Synchronize";

        #endregion

        #region public functions

        protected SheetDisplayHelper CreateSheetDisplayHelper()
        {
            return ObservationApiContext.CreateSheetDisplayHelper();
        }

        public virtual string GetSheetDisplayName(Sheet sheet)
        {
            // A trial is attached only when the overview is unfiltered. The helper is also told
            // whether the view is unfiltered, so its name can include trial context that a
            // filtered view already shows.
            var trialViewModel = TrialId != null ? null : GetTrial(sheet.TrialId);
            var locationViewModel = GetLocation(sheet.LocationId);
            var propertyValueGroup = GetPropertyValueGroup(sheet.PropertyValueGroupId);

            var sheetDisplayHelper = CreateSheetDisplayHelper();
            SheetDisplayContainer sheetDisplayContainer = new SheetDisplayContainer(sheet, trialViewModel, locationViewModel, propertyValueGroup);
            var sheetDisplayName = sheetDisplayHelper.GetSheetOverviewDisplayName(sheetDisplayContainer, TrialId == null);
            return sheetDisplayName;
        }

        /// <summary>
        /// This returns true when the sheet's trial has any new items in the database, or when the
        /// cached change flag for the sheet is set. Blank ids return false. An id that is not among
        /// the loaded sheets can still return true through the cache.
        /// </summary>
        public bool IsSheetWithLocalChanges(string sheetId)
        {
            if (string.IsNullOrWhiteSpace(sheetId))
            {
                return false;
            }

            bool result = false;
            if (Sheets?.Count() > 0)
            {
                var sheet = Sheets.Where(x => x.SheetId == sheetId).FirstOrDefault();
                if (sheet != null)
                {
                    var trial = GetTrial(sheet.TrialId);
                    if (trial != null)
                    {
                        using (var ctx = ObservationApiContext.DbContextFactory.Create())
                        {
                            // The check covers new items across the whole trial, so every loaded
                            // sheet of a trial with one new item is reported as changed.
                            IEnumerable<Item> newItems = ctx.GetNewItemsForTrial(trial.TrialId);
                            result = newItems != null && newItems.Any();
                        }
                    }
                }
            }

            if (result) return true;
            // The cache is filled by InitializeSheets. Missing keys count as unchanged.
            if (ObservationApiContext.SheetIsChangedMap.TryGetValue(sheetId, out var hasChanges) && hasChanges)
                return true;
            return false;
        }

        public virtual string GetSheetDescription(Sheet sheet)
        {
            var propertyValueGroup = GetPropertyValueGroup(sheet.PropertyValueGroupId);

            var sheetDisplayHelper = CreateSheetDisplayHelper();
            var trialViewModel = TrialId == null ? null : GetTrial(sheet.TrialId);
            var locationViewModel = GetLocation(sheet.LocationId);
            SheetDisplayContainer sheetDisplayContainer = new SheetDisplayContainer(sheet, trialViewModel, locationViewModel, propertyValueGroup);
            var sheetDisplayDescription = sheetDisplayHelper.GetSheetOverviewDescription(sheetDisplayContainer);
            return sheetDisplayDescription;
        }

        /// <summary>
        /// This returns null when the groups are not loaded yet or when no group has the id.
        /// </summary>
        private PropertyValueGroup GetPropertyValueGroup(string propertyValueGroupId)
        {
            var propertyValueGroups = _propertyValueGroups;
            return propertyValueGroups == null ? null : propertyValueGroups.FirstOrDefault(pvg => pvg.PropertyValueGroupId == propertyValueGroupId);
        }

        public virtual string GetSheetSynchronisationState(Sheet sheet)
        {
            // The enum value is converted to its member name and upper-cased.
            return Convert.ToString(sheet.SynchronisationState).ToUpper();
        }

        public string GetUserDisplayName(User user)
        {
            return user.Username;
        }


        public void ResetSheetSynchronizationStates()
        {
            using (var ctx = ObservationApiContext.DbContextFactory.Create())
            {
                ctx.ResetSheetSynchronizationStates();
            }
        }

        public void ChangeSheetSynchronizationState(string sheetId, SheetSynchronisationState selectedSynchronisationState)
        {
            using (var ctx = ObservationApiContext.DbContextFactory.Create())
            {
                ctx.UpdateSheetSynchronisationState(sheetId, selectedSynchronisationState);
            }
        }
        /// <summary>
        /// The id must belong to a loaded sheet, otherwise reading PropertyValueGroupId throws. The
        /// cached change flags of every sheet in the same property value group for this user are
        /// removed, so the next InitializeSheets queries them again.
        /// </summary>
        public void BeforeNavigateToSheet(string sheetId)
        {
            var sheet = _sheets.FirstOrDefault(s => s.SheetId == sheetId);
            using (var ctx = ObservationApiContext.DbContextFactory.Create())
            {
                var sheetIds = ctx.GetSheetIdsForPropertyValueGroup(sheet.PropertyValueGroupId, this.ActiveSheetOverviewView.UserId);
                foreach (var id in sheetIds)
                    ObservationApiContext.SheetIsChangedMap.TryRemove(id, out _);
            }
        }

        /// <summary>
        /// The background load is cancelled, and the running synchronisation is asked to cancel
        /// before waiting for it. This way the pause does not keep a load or sync running against a
        /// view that is going away.
        /// </summary>
        public void OnPause(ISheetOverviewView view)
        {
            Log.Debug(m => m("OnPause"));
            ActiveSheetOverviewView?.CancelLoadSheetsBackgroundTask();
            CancelRunningSynchronisationProcess();
            WaitOnSynchronisationTaskCompletion();
        }

        public void OnDestroy(ISheetOverviewView view)
        {
            // After this, ReloadSheets and UpdateViewAfterSyncImpl do nothing until OnResume
            // supplies a new view.
            ActiveSheetOverviewView = null;
        }

        public void OnDidEnterBackground()
        {
            // Without an active view there is nothing to pause, so entering the background is then
            // ignored.
            if (ActiveSheetOverviewView != null)
            {
                Log.Info(m => m($"SheetOverviewPresenter - OnDidEnterBackground"));
                this.OnPause(ActiveSheetOverviewView);
            }
        }

        private TrialViewModel GetTrial(string trialId)
        {
            if (_trialViewModels == null)
            {
                throw new ApplicationException("trials not set");
            }

            // SingleOrDefault returns null when no trial matches and throws when two trials share
            // the id.
            return _trialViewModels.SingleOrDefault(x => x.TrialId == trialId);
        }

        private Location GetLocation(string locationId)
        {
            if (_locations == null)
            {
                throw new ApplicationException("locations not set");
            }

            return _locations.SingleOrDefault(x => x.LocationId == locationId);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Distinct ids keep the query small when many sheets share a group. The result replaces
        /// the whole cached list.
        /// </summary>
        public void InitializePropertyValueGroups(DbContext ctx, ICollection<Sheet> Sheets)
        {
            var propertyValueGroupIds = Sheets.Select(s => s.PropertyValueGroupId).Distinct().ToArray();
            this._propertyValueGroups = ctx.GetPropertyValueGroups(propertyValueGroupIds).ToList();
        }

        private void InitializeAdditionalData(Func<bool> isCancelled)
        {
            if (isCancelled())
            {
                return;
            }

            // The view is read once so all three queries use the same user id.
            var view = _activeSheetOverviewView;
            
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                _trialViewModels = dbContext.GetTrialViewModelsForUser(view.UserId).ToArray();
                _locations = dbContext.GetLocationsForUser(view.UserId).ToArray();
                // Only owners referenced by the loaded locations are fetched. A location without
                // an owner contributes its null id as one distinct value.
                var locationOwnerIds = _locations.Select(l => l.LocationOwnerId).Distinct().ToArray();
                _locationOwners = dbContext.GetLocationOwners(locationOwnerIds).ToArray();
            }
        }

        /// <summary>
        /// Every flag and list is reset first, so a cancelled or failed run leaves no stale
        /// permissions. After a cancel, _groupedSheets stays the empty list set here.
        /// </summary>
        private void InitializeSheets(Func<bool> isCancelled)
        {
            var view = _activeSheetOverviewView;
            this._sheets = new Sheet[0];
            _groupedSheets = new List<SheetGroup>();
            _addSheetsAllowed = false;
            _addSheetsAllowedForTrial = false;
            _editLocationsAllowed = false;

            string translationKey;
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                // Sync states are reset in the database on every load, before the sheets are read.
                context.ResetSheetSynchronizationStates();
                _addSheetsAllowed = context.IsUserAllowedToAddSheets(view.UserId);
                _sheets = context.GetSheetsForUser(view.UserId, TrialId).ToArray();
                this.InitializePropertyValueGroups(context, this._sheets);
                var queriedSheetsCount = 0;
                // The log lambda captures queriedSheetsCount by reference, so it reports the count
                // current when the lambda runs rather than zero.
                using (LogUtils.TimedDebugLog(Log, x => $"Checked _sheetIsChangedMap for {_sheets.Count()} sheets and updated {queriedSheetsCount} sheets in {x} ms."))
                {
                    foreach (var s in this._sheets)
                    {
                        // Only sheets without a cached flag are queried. Flags persist across
                        // reloads until UpdateViewAfterSyncImpl clears them all or
                        // BeforeNavigateToSheet removes a group.
                        if (!ObservationApiContext.SheetIsChangedMap.ContainsKey(s.SheetId))
                        {
                            ObservationApiContext.SheetIsChangedMap[s.SheetId] = context.IsSheetWithLocalChanges(s.SheetId);
                            queriedSheetsCount++;
                        }
                        // Cancellation is checked after each sheet so a long per-sheet query loop
                        // can stop early, leaving _groupedSheets empty.
                        if (isCancelled())
                        {
                            return;
                        }
                    }
                }
            }

            if (isCancelled())
            {
                return;
            }

            // The translation key comes from the filtered trial. It is null when the view is
            // unfiltered or the trial is not among the cached trials.
            var translatedTrial = TrialId == null ? null : _trialViewModels.FirstOrDefault(t => t.TrialId == TrialId);
            translationKey = translatedTrial?.TranslationKey;

            this.ObservationApiContext.TranslationKey = translationKey;

            CreateSheetGroupsByLocationIfNeeded();

            // Selectable trials are fetched only when a filter is set. When TrialId is null,
            // IsNullOrEmpty short-circuits before selectableTrials, which is still null, is
            // touched. For example, if the user may add sheets and filters on a trial that is in
            // the selectable list, both flags become true and the add button shows.
            if (_addSheetsAllowed)
            {
                IEnumerable<Trial> selectableTrials = null;
                if (TrialId != null)
                {
                    using (var context = ObservationApiContext.DbContextFactory.Create())
                    {
                        selectableTrials = context.GetSelectableTrialsForNewSheet(_activeSheetOverviewView.UserId);
                    }
                }

                _addSheetsAllowedForTrial = !string.IsNullOrEmpty(TrialId) && selectableTrials.Any(t => t.TrialId == TrialId);
            }

            // Location editing is allowed only for a filtered trial that defines at least one
            // location property.
            if (!string.IsNullOrEmpty(TrialId))
            {
                using (var context = ObservationApiContext.DbContextFactory.Create())
                {
                    _editLocationsAllowed = context.GetLocationPropertiesForTrial(TrialId).Any();
                }
            }
        }

        private void AfterSheetsLoaded()
        {
            _activeSheetOverviewView.SetAddSheetButtonVisible(_addSheetsAllowed && _addSheetsAllowedForTrial);
            _activeSheetOverviewView.SetFilteredTrialName(GetTrialDisplayName(TrialId));
            // The null fallback covers a cancelled load before _groupedSheets was set.
            _activeSheetOverviewView.SetSheets(_groupedSheets ?? new List<SheetGroup>());
        }

        /// <summary>
        /// In ungrouped mode there is one nameless group holding all sheets ordered by DisplayName,
        /// or no group when there are no sheets. In grouped mode there is one group per LocationId,
        /// ordered by GroupName.
        /// </summary>
        private void CreateSheetGroupsByLocationIfNeeded()
        {
            if (!_activeSheetOverviewView.ShowSheetsGroupedByLocation)
            {
                var sheetGroups = new List<SheetGroup>();
                if (_sheets.Any())
                {
                    //hier eine gruppe machen, die keinen namen / keine liste haben muss
                    sheetGroups.Add(new SheetGroup(SheetGroup.GroupType.SingleSheetOverviewGroup, null, null, null, _sheets.OrderBy(s => s.DisplayName).ToList()));
                }
                _groupedSheets = sheetGroups;
                return;
            }

            var groups = new List<SheetGroup>();
            foreach (var group in _sheets.GroupBy(s => s.LocationId))
            {
                string locationId = group.Key;
                var locationViewModel = _locations.FirstOrDefault(l => l.LocationId == locationId);
                // Every sheet's location must be among the cached locations, otherwise the whole
                // load fails here.
                if (locationViewModel == null)
                {
                    throw new ApplicationException($"Location with id {locationId} not found");
                }

                string displayName = GetLocationDisplayName(locationViewModel);
                string locationOwner = GetLocationOwnerDisplayName(locationViewModel);

                groups.Add(new SheetGroup(SheetGroup.GroupType.Location, locationViewModel.LocationId, displayName, locationOwner, group.ToList()));
            }

            _groupedSheets = groups.OrderBy(ls => ls.GroupName).ToList();
        }

        /// <summary>
        /// This opens one database context per location and appends " *" when the location has
        /// local changes for the user, so "Field A" becomes "Field A *".
        /// </summary>
        private string GetLocationDisplayName(Location location)
        {
            bool hasLocalChanges = false;
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                hasLocalChanges = dbContext.IsLocationWithLocalChanges(location.LocationId, ActiveSheetOverviewView.UserId);
            }

            var displayName = location.DisplayName;
            if (hasLocalChanges)
            {
                return $"{displayName} *";
            }
            return displayName;
        }

        /// <summary>
        /// This returns null when the location has no owner id or the owner cannot be found. A
        /// cache miss falls back to the database, and the result is not added to the cache, so
        /// later misses query again.
        /// </summary>
        private string GetLocationOwnerDisplayName(Location location)
        {
            LocationOwner locationOwnerViewModel = null;
            if (!string.IsNullOrEmpty(location.LocationOwnerId))
            {
                locationOwnerViewModel = _locationOwners.FirstOrDefault(lo => lo.LocationOwnerId == location.LocationOwnerId);
                if (locationOwnerViewModel == null)
                {
                    using (var ctx = ObservationApiContext.DbContextFactory.Create())
                    {
                        locationOwnerViewModel = ctx.Find<LocationOwner>(x => x.LocationOwnerId == location.LocationOwnerId);
                    }
                }
            }

            return locationOwnerViewModel?.DisplayName;
        }
        /// <summary>
        /// This tries the cached location, then the database. It returns an empty string when
        /// neither has it, and the plain name when the location has no owner id. Otherwise it
        /// returns "name | owner". For example, an owner id that resolves to nothing yields "Field
        /// A | ".
        /// </summary>
        public string GetLocationAndOwnerDisplayName(string locationId)
        {
            var location = _locations.FirstOrDefault(l => l.LocationId == locationId);
            if (location == null)
            {
                using (var ctx = ObservationApiContext.DbContextFactory.Create())
                {
                    location = ctx.Find<Location>(x => x.LocationId == locationId);
                }
            }

            if (location == null)
            {
                return string.Empty;
            }

            var locationDisplayName= location.DisplayName;

            if (location.LocationOwnerId == null)
            {
                return $"{locationDisplayName ?? ""}";
            }
            else
            { 
                string locationOwnerDisplayName = GetLocationOwnerDisplayName(location);
                return $"{locationDisplayName} | {locationOwnerDisplayName}";
            }
        }
        #endregion

        /// <summary>
        /// Unlike GetSheetDisplayName, the trial is always attached here, and a null name from the
        /// helper becomes an empty string.
        /// </summary>
        public virtual string GetObservationRoundDisplayName(Sheet sheet)
        {
            var trialViewModel = GetTrial(sheet.TrialId);
            var locationViewModel = GetLocation(sheet.LocationId);
            var propertyValueGroup = GetPropertyValueGroup(sheet.PropertyValueGroupId);

            var sheetDisplayHelper = CreateSheetDisplayHelper();
            SheetDisplayContainer sheetDisplayContainer = new SheetDisplayContainer(sheet, trialViewModel, locationViewModel, propertyValueGroup);
            var sheetDisplayName = sheetDisplayHelper.GetSheetOverviewDisplayName(sheetDisplayContainer, TrialId == null) ?? "";
            return sheetDisplayName;
        }

        /// <summary>
        /// When the trial is not cached, for instance because the view is unfiltered, this falls
        /// back to the capitalized sheets label in ungrouped mode or to "All" plus the sheets label
        /// in grouped mode.
        /// </summary>
        public string GetTrialDisplayName(string trialId)
        {
            var displayName = _trialViewModels.FirstOrDefault(t => t.TrialId == trialId)?.DisplayName;
            
            if (displayName == null)
            {
                if (!_activeSheetOverviewView.ShowSheetsGroupedByLocation)
                {
                    return $"{Translator.Translate(TranslatorConstants.Sheets, TranslationOutputStyle.Capitalized)}";
                }
                else
                {
                    displayName = $"All {Translator.Translate(TranslatorConstants.Sheets)}";
                }
            }

            return displayName;
        }

        public bool IsSheetExpired(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // The expiry decision is delegated to the IsExpired extension on the expiration
            // timestamp.
            return sheet.ExpirationDateTime.IsExpired();
        }

        public bool IsSheetOutdated(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            return sheet.IsOutdated;
        }

        public virtual void ShowExpiredSheetMessage(Sheet sheet)
        {
            ActiveSheetOverviewView.ShowErrorDialog("Expired", $"The selected {Translator.Translate(TranslatorConstants.Sheet)} is expired.", "OK");
        }


        /// <summary>
        /// Creates an overflow menu for the sheet overview.
        /// </summary>
        /// <param name="menu">The wrapped menu</param>
        public virtual void CreateMenu(IWrappedMenu menu)
        {
            Log.Debug(m => m("OnCreateOptionsMenu"));
            // The menu has a single Synchronize item, which is wired to OnSyncButtonClicked.
            menu.AddItem(SynchronizeMenuOptionText, true, OnSyncButtonClicked, true);
        }

        /// <summary>
        /// With loaded sheets, the view switches to selection mode so the user picks what to sync.
        /// With no sheets, synchronisation starts directly. Both paths return true.
        /// </summary>
        private bool OnSyncButtonClicked()
        {
            if (_sheets.Any())
            {
                return EnableSheetSelection();
            }
            return Synchronize();
        }

        private bool EnableSheetSelection()
        {
            var view = ActiveSheetOverviewView;
            view?.SwitchToSheetSelectionMode();
            return true;
        }

        private bool Synchronize()
        {
            Synchronize(ActiveSheetOverviewView);
            return true;
        }

        private bool AskForDatabaseReset()
        {
            // Cancelling the dialog does nothing. Only confirming reaches
            // RemoveDatabaseAndRestart.
            ActiveSheetOverviewView.CreateConfirmationDialog("Are you sure?", "Are you sure that you want to delete the database and everything in it?", RemoveDatabaseAndRestart, () => { });
            return true;
        }

        private void RemoveDatabaseAndRestart()
        {
            // A backup zip is created before the database file is deleted.
            ObservationApiContext.CreateDatabaseBackupZip();
            try
            {
                ObservationApiContext.FileSystem.DeleteFile(ObservationApiContext.DatabasePath);
            }
            catch (Exception e)
            {
                Log.Error(m => m("The database could not be deleted"), e);
                // The exception is rethrown after logging, so a failed delete never sends the view
                // back to the login screen.
                throw;
            }

            ActiveSheetOverviewView.BackToLoginScreen();
        }

        public void ReloadSheets()
        {
            if (ActiveSheetOverviewView != null)
            {
                // InitializeAdditionalData is not passed here, so this reload reuses the trial,
                // location and owner caches from the last full load.
                ActiveSheetOverviewView.LoadSheetsInBackground(null, AfterSheetsLoaded, InitializeSheets);
            }
        }

        /// <summary>
        /// This clears the view's trial filter when the filtered trial is no longer among the
        /// user's cached trials, so the following InitializeSheets loads unfiltered. The
        /// cancellation callback is not consulted.
        /// </summary>
        void CheckTrialId(Func<bool> isCancelled)
        {
            if (!_trialViewModels.Any(t => t.TrialId == ActiveSheetOverviewView.TrialId))
            {
                ActiveSheetOverviewView.TrialId = null;
            }
        }

        protected override void UpdateViewAfterSyncImpl()
        {
            if (ActiveSheetOverviewView != null)
            {
                // Clearing the whole change map makes the next InitializeSheets query local
                // changes for every sheet again.
                this.ObservationApiContext.SheetIsChangedMap.Clear();
                ActiveSheetOverviewView.OnAfterSyncFinished();
                // CheckTrialId runs after the trial cache is refreshed and before the sheets are
                // loaded, so a filter on a trial removed by the sync is dropped first.
                ActiveSheetOverviewView.LoadSheetsInBackground(null, 
                    AfterSheetsLoaded, 
                    InitializeAdditionalData,
                    CheckTrialId,
                    InitializeSheets);
            }
        }

        protected override void BeforeStartSynchronizeImpl()
        {
            EnsureActiveSheetOverviewViewIsNotNull();
        }

        public void DeleteSheet(Sheet selectedSheet)
        {
            // The cancel action is null, so declining the dialog leaves the sheet untouched.
            ActiveSheetOverviewView.CreateConfirmationDialog($"Delete " + Translator.Translate(TranslatorConstants.Sheet), $"Are you sure you want to delete " + Translator.Translate(TranslatorConstants.Sheet) + $" '{GetSheetDisplayName(selectedSheet)}' without syncing?", () =>
                {
                    this.DeleteSheetImpl(selectedSheet.SheetId);
                }, null);
        }

        /// <summary>
        /// The sheet must exist in the database, otherwise reading IsNew throws. Only sheets
        /// flagged IsNew are deleted, yet the view is reloaded in every case.
        /// </summary>
        private void DeleteSheetImpl(string sheetId)
        {
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                var sheet = dbContext.Find<Sheet>(s => s.SheetId == sheetId);
                if (sheet.IsNew)
                {
                    dbContext.DeleteSheets(new[] { sheetId });
                }
            }

            // The full post-sync refresh is reused, which also clears every cached change flag.
            UpdateViewAfterSyncImpl();
        }
    }
}
