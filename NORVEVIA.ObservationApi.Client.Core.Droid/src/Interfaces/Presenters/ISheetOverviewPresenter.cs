/*
 * Declares the presenter contract for the sheet overview screen and adds sheet listing to
 * synchronization. The view is passed on resume, pause and destroy. The presenter exposes the
 * sheets, their grouping by location and the trials, along with message and menu texts and
 * permission flags. Per-sheet helpers answer display questions such as names, local changes, and
 * outdated or expired status.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    /// <summary>
    /// The communication interface to the <see cref="ISheetOverviewView"/>'s presenter.
    /// </summary>
    public interface ISheetOverviewPresenter : ISynchronizePresenter
    {
        Sheet[] Sheets { get; }
        List<SheetGroup> LocationsWithSheets { get; }
        TrialViewModel[] Trials { get; }

        string SynchronizeMenuOptionText { get; }
        string NoTrialSelectedMessage { get; }
        string NoSheetsMessage { get; }

        bool AddSheetsAllowed { get; }
        bool AddSheetsAllowedForTrial { get; }
        bool EditLocationsAllowed { get; }
        string SheetDetailsText { get; }
        string DeleteSheetText { get; }
        string SheetText { get; }

        // Lifecycle methods
        void OnResume(ISheetOverviewView view);
        void OnPause(ISheetOverviewView view);
        void OnDestroy(ISheetOverviewView view);

        void CreateMenu(IWrappedMenu menu);
        void OnDidEnterBackground();

        bool IsSheetWithLocalChanges(string sheetId);
        string GetSheetDisplayName(Sheet sheet);
        string GetSheetDescription(Sheet sheet);
        string GetSheetSynchronisationState(Sheet sheet);
        string GetUserDisplayName(User user);
        string GetLocationAndOwnerDisplayName(string locationId);

        /// <summary>
        /// Synchronization states can be cleared for all sheets at once, or set for one sheet by
        /// its id.
        /// </summary>
        void ResetSheetSynchronizationStates();
        void ChangeSheetSynchronizationState(string sheetId, SheetSynchronisationState selectedSynchronisationState);

        void ReloadSheets();

        string GetTrialDisplayName(string trialId);
        bool IsSheetOutdated(Sheet sheet);
        bool IsSheetExpired(Sheet sheet);
        void ShowExpiredSheetMessage(Sheet sheet);

        void DeleteSheet(Sheet selectedSheet);

        /// <summary>
        /// Takes the id of the sheet about to be opened, before navigation happens.
        /// </summary>
        void BeforeNavigateToSheet(string sheetId);
    }
}
