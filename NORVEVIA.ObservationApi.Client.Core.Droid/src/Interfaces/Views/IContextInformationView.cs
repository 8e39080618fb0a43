/*
 * View contract for the context information screen, which also handles Bluetooth devices. The
 * presenter fills its items and tells it when the selected sheet item changes. It also jumps to
 * items by index and shows a not-found dialog or a dialog to choose among items for a barcode.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IContextInformationView : IHasBluetoothDeviceSelectorOptionView
    {
        string UserId { get; }

        void SetItems(List<ContextInformationItem> contextInformationItems);

        void SelectedListViewSheetItemChanged(ListViewSheetItem listViewSheetItem);

        void RefreshContextInformation();

        void ShowItemNotFoundDialog(string title, string message, string buttonText);

        void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode);

        void JumpToItem(int itemIndex);

        void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed);

        void RefreshViewsAfterPhotosChangedWhenDialogIsVisisble();

        void UpdateItemInfoFooter(bool refreshPropertyList = true);
    }
}
