/*
 * Declares the presenter for the grid overview of a sheet, extending the shared observation and
 * Bluetooth contracts. It follows the view's create, resume, pause and destroy steps. It loads
 * property values for the row range between the first and last visible positions, and it jumps to
 * search matches. It also tracks a sorted property, a pinned item and whether a property dialog is
 * open.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IObservationOverviewPresenter : IObservationPresenterBase ,IBluetoothPresenter
    {
        string SortedPropertyId { get; }
        string CurrentlyPinnedItemId { get; }
        bool IsDialogOpened { get; set; }
        void OnCreateObservationOverviewView(IObservationOverviewView view);

        void OnResumeObservationOverviewView(IObservationOverviewView view, string selectedItemId);

        void OnPauseObservationOverviewView(IObservationOverviewView view);

        void OnDestroyObservationOverviewView(IObservationOverviewView view);
        ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item);
        void OnObservationViewReturnedFromOverview(IRefinableView view);
        /// <summary>
        /// Takes the visible range from the view, so values can be loaded for those rows rather
        /// than for the whole sheet.
        /// </summary>
        void LoadPropertyValuesForItemRange(IObservationOverviewView view, int firstVisisbleItemPosition, int lastVisibleItemPosition);

        void SetSelectedListViewSheetItemForOverview(string itemId);
        void JumpToNextMatch(IObservationOverviewView view, string searchTerm);

        void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);
        void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);
        /// <summary>
        /// Receives the row position and property id of the closed dialog and returns a bool to the
        /// caller.
        /// </summary>
        bool OnPropertyDialogClosed(int itemRowPosition, string propertyId);
        void ReopenLastPropertyDialog();
        /// <summary>
        /// Takes no arguments; the pinned item is exposed through CurrentlyPinnedItemId and
        /// GetPinnedRowOverviewItem.
        /// </summary>
        void OnPinButtonClicked();
        ObservationOverviewItem GetPinnedRowOverviewItem();
    }
}
