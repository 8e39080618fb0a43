/*
 * Drives a wizard that creates a sheet for one trial. OnCreate checks that the user may add sheets
 * to the trial, loads location owners and locations through loaders held on ObservationApiContext,
 * builds the editable sheet, and gives the view its pages and fields. Which pages appear depends
 * on state set during that setup, so InitializeTrial, InitializeTrialData and CreateMutableSheet
 * must run in that order before CreateWizardPages. The view sends user choices back through the
 * Set methods, which keep the sheet and the loaders' selections in step. SaveButtonClicked
 * validates those choices, has the loaders persist owner and location, then saves the sheet and
 * dismisses the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Sheets;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class AddSheetWizardPresenter : PresenterBase, IAddSheetWizardPresenter
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by InitializeTrial and null until then; InitializeTrialData and CreateMutableSheet
        /// read its TrialId, so they must run after it.
        /// </summary>
        private Trial _trial;
        private readonly SheetFactory _sheetFactory;
        /// <summary>
        /// Taken from the user's trial-user row in InitializeTrialData and exposed unchanged
        /// through TrialExpirationDate.
        /// </summary>
        private DateTime? _trialExpirationDateTime;

        protected MutableSheet _mutableSheet;
        protected IAddSheetWizardView _currentWizardView;
        /// <summary>
        /// These three flags are computed in InitializeTrialData. CreateMutableSheet reads the two
        /// permission flags, and CreateWizardPagesImpl reads _hasLocationProperties.
        /// </summary>
        private bool _hasLocationProperties;
        private bool _addLocationOwnersAllowed;
        private bool _addLocationsAllowed;

        /// <summary>
        /// When true, the location-owner page and the owner summary field are left out.
        /// </summary>
        protected bool _skipLocationOwners;

        /// <summary>
        /// Null when no loader exists on the context, for example after OnDestroy has cleaned it
        /// up.
        /// </summary>
        public List<MutableLocation> Locations => ObservationApiContext.LocationsLoader?.Locations;
        protected virtual string Title => Translator.Translate(TranslatorConstants.AddSheet, TranslationOutputStyle.Capitalized);
        protected virtual string SaveButtonText => "Observe";

        public MutableSheet MutableSheet => _mutableSheet;

        public string SelectedLocationOwnerId => ObservationApiContext.LocationOwnersLoader?.SelectedLocationOwnerId;

        private LocationOwners.LocationOwnersLoader LocationOwnersLoader => ObservationApiContext.LocationOwnersLoader;

        private LocationsLoader LocationsLoader => ObservationApiContext.LocationsLoader;

        public DateTime? TrialExpirationDate => _trialExpirationDateTime;

        public AddSheetWizardPresenter(string contextId) : base(contextId)
        {
           _sheetFactory = new SheetFactory(contextId);
        }

        /// <summary>
        /// Order matters here. The view is stored first because InitializeTrialData reads its
        /// UserId. The trial must be loaded before its data, and the permission flags must be set
        /// before CreateMutableSheet. Page and field creation need the sheet and
        /// _skipLocationOwners.
        /// </summary>
        public void OnCreate(IAddSheetWizardView view)
        {
            Log.Info(m => m("AddSheetWizardPresenter - OnCreate"));

            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.AddSheet);  

            // Reset so a value from an earlier OnCreate on the same instance does not carry over.
            _skipLocationOwners = false;
            _currentWizardView = view;
            InitializeTrial(view.UserId, view.TrialId);
            InitializeTrialData();
            CreateMutableSheet(view.LocationId);

            view.SetTitle(Title);

            var pages = CreateWizardPages();
            view.InitializeWizardPages(pages);

            // Sorted because the factory methods may return fields out of order. For example, the
            // summary's owner field is appended last with Position 1.
            var detailFields = CreateSheetDetailFields().OrderBy(f => f.Position).ToList();
            view.SetSheetDetailsFields(detailFields);

            var summaryFields = CreateSheetSummaryFields().OrderBy(f => f.Position).ToList();
            view.SetSheetSummaryFields(summaryFields);
        }

        public void OnDestroy()
        {
            Log.Info(m => m("AddSheetWizardPresenter - OnDestroy"));

            _currentWizardView = null;
            _mutableSheet = null;
            ObservationApiContext.CleanupLocationsLoader();
            ObservationApiContext.CleanupLocationOwnersLoader();
        }

        /// <summary>
        /// Decides whether the owner step can be skipped and may preselect a location. Example:
        /// owners cannot be added, there is exactly one owner, locations cannot be added, and every
        /// loaded location belongs to that owner. The owner is then skipped and selected. If
        /// exactly one location exists and no id was passed, it is selected too.
        /// </summary>
        private void CreateMutableSheet(string initialLocationId)
        {
            _mutableSheet = _sheetFactory.CreateMutableSheet(null);
            _mutableSheet.TrialId = _trial.TrialId;

            if (!_addLocationOwnersAllowed)
            {
                // With no owners there is nothing to choose, so the owner page is dropped.
                if (LocationOwnersLoader.LocationOwners.Count == 0)
                {
                    _skipLocationOwners = true;
                }
                else if (LocationOwnersLoader.LocationOwners.Count == 1 && !_addLocationsAllowed)
                {
                    // Loads locations before checking their owners; only the user id is passed
                    // here.
                    LocationsLoader.InitializeIfNeeded(_currentWizardView.UserId);
                    var locationOwnerId = LocationOwnersLoader.LocationOwners.FirstOrDefault()?.LocationOwnerId;
                    // All returns true on an empty list, so with no locations the single owner is
                    // still skipped and selected.
                    if (LocationsLoader.Locations.All(l => l.LocationOwnerId == locationOwnerId))
                    {
                        _skipLocationOwners = true;
                        // Also initializes the locations loader for this owner.
                        SetSelectedLocationOwnerId(locationOwnerId);
                    }
                }
            }

            // A single location is picked automatically only when the user can neither choose
            // another owner nor add a location.
            if (string.IsNullOrEmpty(initialLocationId) && _skipLocationOwners && !_addLocationsAllowed && LocationsLoader.Locations.Count == 1)
            {
                initialLocationId = LocationsLoader.Locations.FirstOrDefault()?.LocationId;
            }

            // SetSelectedLocationId ignores ids not found in Locations, so an unknown initial id
            // leaves LocationId null and the location page is shown.
            if (!string.IsNullOrEmpty(initialLocationId))
            {
                SetSelectedLocationId(initialLocationId);
            }
        }

        /// <summary>
        /// The trial id must be among the user's selectable trials. Otherwise this throws, which
        /// stops OnCreate before any loader is created.
        /// </summary>
        private void InitializeTrial(string userId, string trialId)
        {
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                var selectableTrials = context.GetSelectableTrialsForNewSheet(userId);
                this._trial = selectableTrials.FirstOrDefault(t => t.TrialId == trialId);

                if (this._trial == null)
                {
                    throw new ApplicationException($"AddSheetWizardPresenter - InitializeTrials: User with id {userId} is not allowed to add sheets for trial with id {trialId}");
                }

                Log.Info(m => m($"AddSheetWizardPresenter - InitializeTrial: Loaded trial with id {trialId}"));
            }
        }

        public string GetDateLabelText()
        {
            return Translator.Translate(TranslatorConstants.SheetDate, TranslationOutputStyle.Capitalized);
        }

        public virtual string GetLocationDisplayString(string locationId)
        {
            // Falls back to a placeholder when there is no loader, no match, or a null id.
            return Locations?.FirstOrDefault(t => t.LocationId == locationId)?.DisplayName ?? $"<no {Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Default)} selected>";
        }

        public virtual string GetLocationLabelText()
        {
            return Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Capitalized);
        }

        public virtual string GetSheetNameLabelText()
        {
            return Translator.Translate(TranslatorConstants.SheetName, TranslationOutputStyle.Capitalized);
        }

        public virtual string GetTrialDisplayString()
        {
            return _trial?.DisplayName ?? $"<select {Translator.Translate(TranslatorConstants.Trial, TranslationOutputStyle.Default)}>";
        }

        public virtual string GetTrialLabelText()
        {
            return Translator.Translate(TranslatorConstants.Trial, TranslationOutputStyle.Capitalized);
        }

        public virtual string GetSelectTrialTitle()
        {
            return Translator.Translate(TranslatorConstants.SelectTrial, TranslationOutputStyle.Capitalized);
        }

        public virtual string GetSelectLocationTitle()
        {
            return Translator.Translate(TranslatorConstants.SelectLocation, TranslationOutputStyle.Capitalized);
        }

        public virtual string GetDeleteSheetButtonText()
        {
            return $"Delete {Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default)}";
        }

        /// <summary>
        /// The time of day is dropped, and start and end are set to the same day.
        /// </summary>
        public void SetPropertyValueGroupDate(DateTime dateTime)
        {
            _mutableSheet.PropertyValueGroupStartDateTime = dateTime.Date;
            _mutableSheet.PropertyValueGroupEndDateTime = dateTime.Date;
            Log.Info(m => m("AddSheetWizardPresenter - SetPropertyValueGroupDate: updated _mutableSheet's PropertyValueGroupDate to '{0}'", dateTime.ToShortDateString()));
        }

        /// <summary>
        /// The checks run in order, and the first failure shows an error and returns. Nothing is
        /// persisted until a location and a date are both set. The owner is persisted before the
        /// location, and the location before the sheet.
        /// </summary>
        public void SaveButtonClicked()
        {
            // SetSelectedLocationId keeps these two values equal. A mismatch throws instead of
            // showing a dialog.
            if (LocationsLoader.SelectedLocationId != _mutableSheet.LocationId)
            {
                throw new ApplicationException("AddSheetWizardPresenter - SaveButtonClicked: LocationsLoader selected location id is not equal to mutableSheet.LcationId");
            }

            string errorMessage;

            var selectedLocation = LocationsLoader.SelectedLocation;
            if (selectedLocation == null)
            {
                var location = Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Default);
                ProcessSaveErrorMessage($"No {location} selected. Please add or select a {location} first");
                return;
            }

            if (!_mutableSheet.PropertyValueGroupStartDateTime.HasValue)
            {
                var sheet = Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default);
                ProcessSaveErrorMessage($"No {sheet} date selected. Please select a date first");
                return;
            }

            // errorMessage is reused by each out call, so only the failing step's message is
            // shown.
            if (!LocationOwnersLoader.PersistSelectedLocationOwnerIfNeeded(_currentWizardView.UserId, out errorMessage))
            {
                ProcessSaveErrorMessage(errorMessage);
                return;
            }

            if (!LocationsLoader.PersistSelectedLocationAndValues(out errorMessage))
            {
                ProcessSaveErrorMessage(errorMessage);
                return;
            }

            var result = _sheetFactory.SaveMutableSheet(_mutableSheet, _currentWizardView.UserId, out errorMessage);
            if (!result.Success)
            {
                // For a duplicate, the user is offered the existing sheet; confirming dismisses
                // the wizard with that sheet's id.
                if (result.DidFindExistingSheet)
                {
                    Log.Info(m => m("AddSheetWizardPresenter - SaveButtonClicked: save was not succesfull, sheet already exists, sheet with id : '{0}'", result.DuplicateSheetId));
                    _currentWizardView.ShowOkCancelMessage(
                        Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Capitalized) + " already exists",
                        $"You've tried to create a {Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default)} that already exists. Do you want to open the existing {Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default)}?",
                        "Open " + Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default),
                        () => { _currentWizardView.Dismiss(result.DuplicateSheetId); });

                    return;
                }

                ProcessSaveErrorMessage(errorMessage);
                return;
            }

            // CreateNewSheet selects whether the event is labelled as an add or an update.
            ObservationApiContext.AnalyticsHelper.TrackEvent(AnalyticsConstants.Events.SaveSheet.Name, new Dictionary<string, string>{{AnalyticsConstants.Events.SaveSheet.SaveAction,  _mutableSheet.CreateNewSheet ? AnalyticsConstants.Events.SaveSheet.SaveActionAdd: AnalyticsConstants.Events.SaveSheet.SaveActionUpdate }});

            Log.Info(m => m("AddSheetWizardPresenter - SaveButtonClicked: Sheet sucesfully saved, dismiss AddSheetView"));
            // Only a newly created sheet's id is passed back; an update dismisses with null.
            _currentWizardView.Dismiss( _mutableSheet.CreateNewSheet ? _mutableSheet.SheetId : null );
        }

        private void ProcessSaveErrorMessage(string errorMessage)
        {
            Log.Info(m => m("AddSheetWizardPresenter - SaveButtonClicked: save was not succesfull, will show alert dialog with message: '{0}'", errorMessage));
            // The callback does nothing, so the dialog closes and the wizard stays open for
            // correction.
            _currentWizardView.ShowErrorMessage( $"Unable to save {Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default)}", errorMessage, () => { return; });
        }
        
        /// <summary>
        /// Requires _trial and _currentWizardView to be set. Loaders are created only if absent, so
        /// existing loaders and their selections are reused. The locations loader is initialized
        /// with whatever owner the owner loader has selected, which may be null.
        /// </summary>
        public void InitializeTrialData()
        {
            var trialId = _trial.TrialId;
            ObservationApiContext.CreateLocationOwnersLoaderIfNotExits(trialId);
            LocationOwnersLoader.InitializeIfNeeded();

            ObservationApiContext.CreateLocationsLoaderIfNotExits(trialId);
            LocationsLoader.InitializeIfNeeded(
                _currentWizardView.UserId,
                LocationOwnersLoader.SelectedLocationOwnerId);

            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                _hasLocationProperties =
                    context.GetLocationPropertiesForTrial(trialId).Any();

                var trialUser = context.GetTrialUsersForUser(_currentWizardView.UserId).FirstOrDefault(t => t.TrialId == trialId);
                var featureSupported = context.IsFeatureSupported("locations.add");
                // Adding owners needs the feature plus both permissions. Adding locations needs
                // only the feature and AllowAddLocations.
                _addLocationOwnersAllowed = featureSupported && trialUser.AllowAddLocations && trialUser.AllowAddLocationOwners;
                _addLocationsAllowed = featureSupported && trialUser.AllowAddLocations;
                _trialExpirationDateTime = trialUser.ExpirationDateTime;
            }

            Log.Info(m => m("AddSheetWizardPresenter - SetSelectedTrialId: updated _mutableSheet's TrialId to {0}", trialId));
        }

        /// <summary>
        /// An empty id clears both the sheet's and the loader's selection. A known id sets the
        /// sheet, the loader, and the owner selection. An unknown id only logs a warning and leaves
        /// the previous selection unchanged.
        /// </summary>
        public void SetSelectedLocationId(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                LocationsLoader.SetSelectedLocationId(null);
                _mutableSheet.LocationId = null;
            }
            else
            {
                if (this.Locations != null && this.Locations.Any(l => l.LocationId == locationId))
                {
                    _mutableSheet.LocationId = locationId;
                    LocationsLoader.SetSelectedLocationId(locationId);
                    var location = Locations.FirstOrDefault(l => l.LocationId == locationId);
                    // Keeps the owner in step with the chosen location, so the summary and
                    // PersistSelectedLocationOwnerIfNeeded use that location's owner.
                    LocationOwnersLoader.SelectedLocationOwnerId = location.LocationOwnerId;
                    Log.Info(m => m("AddSheetWizardPresenter - SetSelectedLocationId: updated _mutableSheet's LocationId to {0}", locationId)); 
                }
                else
                {
                    Log.Warn(m => m("AddSheetWizardPresenter - SetSelectedLocationId: tried to set LocationId to {0}, location was not found for trial {1}", locationId, _mutableSheet.TrialId));
                }
            }
        }

        /// <summary>
        /// Creates the locations loader for the view's TrialId if none exists, then initializes it
        /// for the user and the given owner.
        /// </summary>
        public void SetSelectedLocationOwnerId(string locationOwnerId)
        {
            LocationOwnersLoader.SelectedLocationOwnerId = locationOwnerId;
            ObservationApiContext.CreateLocationsLoaderIfNotExits(_currentWizardView.TrialId);
            LocationsLoader.InitializeIfNeeded(
                _currentWizardView.UserId,
                locationOwnerId);
        }

        /// <summary>
        /// Ignored when there is no sheet, for example after OnDestroy. The stored name is trimmed,
        /// but the log shows the untrimmed input.
        /// </summary>
        public void SetSheetName(string name)
        {
            if (_mutableSheet != null)
            {
                _mutableSheet.DisplayName = name.Trim();
                Log.Info(m => m("AddSheetWizardPresenter - SetSheetName: updated _mutableSheet's DisplayName to '{0}'", name));
            }
        }

        /// <summary>
        /// Guards the overridable implementation, which dereferences _mutableSheet.
        /// </summary>
        public List<AddSheetPage> CreateWizardPages()
        {
            if (_mutableSheet == null)
            {
                throw new ApplicationException("MutableSheet is null, call CreateMutableSheet first");
            }

            return CreateWizardPagesImpl();
        }

        /// <summary>
        /// Positions run from 0 in the order pages are added. Example: no owner, no location and no
        /// location properties gives owner 0, location 1, details 2, summary 3. A preselected
        /// location with properties gives properties 0, details 1, summary 2.
        /// </summary>
        public virtual List<AddSheetPage> CreateWizardPagesImpl()
        {
            var pages = new List<AddSheetPage>();

            int position = -1;

            // The owner page appears only when it is not skipped and neither a location nor an
            // owner is already chosen.
            if (!_skipLocationOwners && _mutableSheet.LocationId == null && LocationOwnersLoader.SelectedLocationOwnerId == null)
            {
                position++;
                pages.Add(new AddSheetPage { Position = position, PageType = AddSheetPage.Type.LocationOwner });
            }
            if (_mutableSheet.LocationId == null)
            {
                position++;
                pages.Add(new AddSheetPage { Position = position, PageType = AddSheetPage.Type.Location });
            }
            if (_hasLocationProperties)
            {
                position++;
                pages.Add(new AddSheetPage{ Position = position, PageType = AddSheetPage.Type.LocationProperties });
            }

            position++;
            pages.Add(new AddSheetPage { Position = position, PageType = AddSheetPage.Type.SheetDetails});
            position++;
            pages.Add(new AddSheetPage { Position = position, PageType = AddSheetPage.Type.Summary});

            return pages;
        }




        /// <summary>
        /// The date is required; the display name is optional.
        /// </summary>
        public virtual List<AddSheetField> CreateSheetDetailFields()
        {
            return new List<AddSheetField>
            {
                new AddSheetField{ FieldType = AddSheetField.Type.Date , Required = true, Position = 1 },
                new AddSheetField{ FieldType = AddSheetField.Type.DisplayName, Required = false, Position = 2 }
            };
        }

        /// <summary>
        /// Position 1 is reserved for the owner field. When owners are skipped, positions run 0, 2,
        /// 3, 4 with a gap, which sorting in OnCreate tolerates.
        /// </summary>
        public virtual List<AddSheetField> CreateSheetSummaryFields()
        {
            var fields= new List<AddSheetField>
            {
                new AddSheetField{ FieldType = AddSheetField.Type.Trial, Required = true, Position = 0 },
                new AddSheetField{ FieldType = AddSheetField.Type.Location , Required = true, Position = 2 },
                new AddSheetField{ FieldType = AddSheetField.Type.Date , Required = true, Position = 3 },
                new AddSheetField{ FieldType = AddSheetField.Type.DisplayName, Required = false, Position = 4 },
            };

            if (!_skipLocationOwners)
            {
                fields.Add(new AddSheetField { FieldType = AddSheetField.Type.LocationOwner, Required = true, Position = 1 });
            }

            return fields;
        }

        /// <summary>
        /// Deletion happens only after the user confirms the dialog.
        /// </summary>
        public void DeleteSheetClicked(IAddSheetWizardView view)
        {
            var translatedSheet = Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default);
            view.ShowOkCancelMessage($"Delete {translatedSheet}",
                $"Are you sure you want to delete this {translatedSheet}?\nThis will also delete all observations and photos.",
                $"Delete {translatedSheet}", 
                () =>
                {
                    DeleteSheet(view);
                });
        }

        /// <summary>
        /// Deletes the row matching the current sheet's SheetId, then dismisses the view with null.
        /// </summary>
        public void DeleteSheet(IAddSheetWizardView view)
        {
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                context.DeleteSheets( new []{ _mutableSheet.SheetId });
            }

            view.Dismiss(null);
        }

        public string GetLocationOwnerLabelText()
        {
            return Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Capitalized);
        }

        public string GetLocationOwnerDisplayNameText()
        {
            return LocationOwnersLoader?.SelectedLocationOwner?.DisplayName ?? "<none>";
        }
    }
}
