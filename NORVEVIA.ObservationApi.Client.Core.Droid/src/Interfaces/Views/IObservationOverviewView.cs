using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// An observation overview view, can be created from a list of items or from a save search result.
    /// </summary>
    public interface IObservationOverviewView : IRefinableView, IHasItemContextMenuView, IHasSubitemContextMenuView, IHasBluetoothDeviceSelectorOptionView
    {
        /// <summary>
        /// Overview table of all items in a sheet, with context menus and Bluetooth scanning.
        /// </summary>
        string UserId { get; }

        /// <summary>
        /// Index into the refined item list, not into the unrefined one.
        /// </summary>
        int SelectedItemIndex { get; }

        string SheetId { get; }

        void SetItems(List<ListViewSheetItem> items, int selectedItemIndex);

        void SetTitleAndSubtitle(string title, string subtitle);

        /// <summary>
        /// The first and last visible positions limit which rows get their values loaded.
        /// </summary>
        void ItemsLoaded(int firstVisibleItemStart, int lastVisisbleItemStart, List<int> itemIndexes);
        
        /// <summary>
        /// Refresh a property of an item
        /// <param name="index">The index of the item which changed</param>
        /// <param name="propertyId">The id of the property which was changed</param>
        /// </summary>
        void RefreshItemAtIndex(int index, string propertyId);

        void ShowMessageToUser(string title, string message);

        void ShowItemNotFoundDialog(string title, string message, string buttonText);

        void JumpToItem(int itemIndex);

        void SetSearchHint(string hintText);

        void SetSelectedRowIndex(int itemIndex);

        void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode);

        void OpenContextInformationForCurrentItem(object sender);

        void OpenItemInfoDialog(string contextId, string itemId);

        /// <summary>
        /// After taking a picture of a value of the currently selected item in the BluetoothDeviceTestView, we
        /// have left the view/activity and must reopen it.
        /// </summary>
        void ReopenDialog();

        /// <summary>
        /// The caller has to Dispose the returned dialog when loading ends.
        /// </summary>
        ILoadingItemsDialog ShowLoadingItemsDialog();
        void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed);

        void OnPropertyDialogClosed();

        void RefreshViewsAfterPhotosChangedWhenDialogIsVisisble();

        void OpenEditSheetDialog();

        void ShowMessageDialog(string title, string message, string positiveButtonText, string negativeButtonText,
            System.Action positiveButtonAction);

        /// <summary>
        /// Undoes OnRowPinned, so the pinned row scrolls with the list again.
        /// </summary>
        void UnpinPinnedRow();

        void OnRowPinned(ListViewSheetItem item);

        void UpdateItemInfoFooter(bool refreshPropertyList = true);
    }
}
