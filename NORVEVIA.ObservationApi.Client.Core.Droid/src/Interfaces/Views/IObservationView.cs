/*
 * View contract for the per-item observation screen. It combines refinement, the item and subitem
 * context menus and Bluetooth support. It adds navigation among items and properties and switching
 * between the item and subitem property lists. It also covers photo display, a detail view
 * refresh, and dialogs for editing the sheet and filtering items.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IObservationView : IRefinableView, IHasItemContextMenuView, IHasSubitemContextMenuView, IHasBluetoothDeviceSelectorOptionView
    {
        string UserId { get; }
        string SheetId { get; }

        bool IsFirstSheet { get; }

        void SetTitleAndSubtitle(string title, string subtitle);
        void RefreshDetailsView();

        void OpenObservationOverviewForCurrentSheet();

        void UpdatePropertyValues();

        void JumpToFirstPropertyView();

        void SelectedListViewSheetItemChanged(ListViewSheetItem listViewSheetItem);

        void ShowItemProperties();

        void ShowSubitemProperties();

        void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode);

        void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed);

        void OnCurrentItemChanged();

        void ShowMessageToUser(string title, string message);

        void NavigateToPropertyIndex(int index);

        bool HideKeyboardAndClearFocus();

        /// <summary>
        /// Returns a handle whose Dispose method the caller can use once loading ends.
        /// </summary>
        ILoadingItemsDialog ShowLoadingItemsDialog();
        void SetItems(List<ListViewSheetItem> listViewSheetItems);

        void OpenEditSheetDialog();

        void OpenItemFilterDialog();

        void UpdateItemInfoFooter(bool refreshPropertyList = true);
    }
}
