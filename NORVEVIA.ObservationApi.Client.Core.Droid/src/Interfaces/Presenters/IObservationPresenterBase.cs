using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    /// <summary>
    /// Presenter contract shared by the screens that show one sheet's items and subitems, their
    /// property values and photos; it extends the Bluetooth presenter so scanned values can be
    /// routed into the current item.
    /// </summary>
    public interface IObservationPresenterBase : IBluetoothPresenter
    {
        Sheet Sheet { get; }
        string GetDisplayName(ListViewSheetItem item);
        string GetDescription(ListViewSheetItem item);
        SheetPropertyView GetProperty(string propertyId);

        /// <summary>
        /// Refined properties are those left after the user's property selection; item and subitem
        /// properties are exposed separately because subitems carry their own property set.
        /// </summary>
        SheetPropertyView[] RefinedProperties { get; }
        SheetPropertyView[] RefinedItemProperties { get; }
        SheetPropertyView[] RefinedSubitemProperties { get; }

        bool IsShowItemInfoEnabled { get; }
        /// <summary>
        /// The Supported flags say whether the sheet allows adding at all; the Enabled flags also
        /// depend on the current selection, so a menu entry can be shown but disabled.
        /// </summary>
        bool IsAddItemsSupported { get; }
        bool IsAddItemEnabled { get; }
        bool IsEditItemEnabled { get; }
        bool IsDeleteItemEnabled { get; }
        bool HasContextInformation { get; }

        bool IsAddSubitemsSupported { get; }
        bool IsAddSubitemEnabled { get; }
        bool IsEditSubitemEnabled { get; }
        bool IsDeleteSubitemEnabled { get; }

        int MinimumPropertyViewWidth { get; }
        string PropertiesRefinementText { get; }

        /// <summary>
        /// Items in the order and subset produced by the current sort and filter; indexes passed to
        /// views refer to this list, not to the unrefined items.
        /// </summary>
        List<ListViewSheetItem> RefinedListViewSheetItems { get; }
        /// <summary>
        /// The optional action runs after the view has applied the refined list, so it can rely on
        /// the new indexes.
        /// </summary>
        void OnRefineCompleted(IRefinableView view, Action afterRefineAction = null);

        /// <summary>
        /// Create photo for the property with the specified phot id.
        /// </summary>
        /// <param name="photoIdentifier"></param>
        void CreatePhoto(PhotoIdentifier photoIdentifier);

        /// <summary>
        /// Delete the photo with the sepcified photo id.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="pictureUtility"></param>
        /// <param name="photoId"></param>
        void DeletePhoto(IPropertyPhotoView view, IPictureUtility pictureUtility, string photoId);

        /// <summary>
        /// Finish taking the photo. Needs to get called when a photo is taken. 
        /// Eiher directly from a button IN the photo view, or from a context menu OUTSIDE the photo view
        /// </summary>
        void OnAfterPictureTaken();

        List<Photo> GetPhotosForProperty(string propertyId);

        string GetShowItemInfoMenuTitle();
        string GetSheetDetailsMenuTitle();
        string GetAddItemMenuTitle();
        string GetEditItemMenuTitle();
        string GetDeleteItemMenuTitle();
        string GetAddSubitemMenuTitle();
        string GetEditSubitemMenuTitle();
        string GetDeleteSubitemMenuTitle();

        /// <summary>
        /// Show context information.
        /// </summary>
        /// <param name="view"></param>
        void OnContextInformationClicked(IObservationOverviewView view);

        /// <summary>
        /// Show the item info.
        /// </summary>
        /// <param name="view"></param>
        void OnShowItemInfoClicked(IObservationOverviewView view);

        /// <summary>
        /// Add an item...
        /// </summary>
        /// <param name="view"></param>
        void OnAddItemClicked(IHasItemContextMenuView view);

        /// <summary>
        /// Edit the current item.
        /// </summary>
        /// <param name="view"></param>
        void OnEditItemClicked(IHasItemContextMenuView view);

        /// <summary>
        /// Delete the current item.
        /// </summary>
        /// <param name="view"></param>
        void OnDeleteItemClicked(IHasItemContextMenuView view);

        /// <summary>
        /// Add subitem to the item.
        /// </summary>
        /// <param name="view"></param>
        void OnAddSubitemClicked(IHasSubitemContextMenuView view);


        /// <summary>
        /// Edit the selected subitem.
        /// </summary>
        void OnEditSubitemClicked(IHasSubitemContextMenuView view);

        /// <summary>
        /// Delete the selected subitem.
        /// </summary>
        void OnDeleteSubitemClicked(IHasSubitemContextMenuView view);

        /// <summary>
        /// The user clicked on the edit sheet menu item.
        /// </summary>
        void OnEditSheetClicked();

        void OpenRefineDialog(IRefinableView view);
        void OnAfterPictureTakenFromDialog(IPropertyPhotoView view);

        /// <summary>
        /// Can be null when no item is selected; CurrentItemId follows this selection.
        /// </summary>
        ListViewSheetItem SelectedListViewSheetItem { get; }
        string CurrentItemId { get; }

        void OnThumbnailLongPress(IPropertyPhotoView view, string photoId);
        void OnPhotoThumbnailClicked(Photo photo, IPropertyPhotoView view, IPictureUtility pictureUtility);

        /// <summary>
        /// Each inner list holds the photos of one day, so the view can render a section per day.
        /// </summary>
        List<List<Photo>> GetPhotosGroupedByDayForProperty(string propertyId);

        void DeletePhotoMenuItemClicked(IPropertyPhotoView view, string photoId);

        void ShowFullScreenImage(string propertyId, string photoId, string photoPath);

        string GetItemDisplayName(Item item);
        void DeleteItem(IDynamicListViewSheetItemView view);
        void DeleteSubitem(IDynamicListViewSheetItemView view);
        string GetPropertyName(SheetPropertyView property);

        void HandleSelectedItemFromDialog(IItemSelectionDialog dialog, ListViewSheetItem item);

        bool HideKeyboard();

        int PropertyCountShowSearch { get;  }
        string ReadOnlyNoPhotosText { get; }

        /// <summary>
        /// Passing forceReload true reloads the name and description from storage instead of using
        /// any cached value.
        /// </summary>
        void UpdateSheetDisplayNameAndDescription(bool forceReload);

        CodeTableValue[] GetCodeTableValues(string codeTableId);

        /// <summary>
        /// Follows the Try pattern: returns false when the item has no value for the property, and
        /// the out value must not be used then.
        /// </summary>
        bool TryGetPropertyValue(string itemId, string propertyId, out MutableValueContainer tempPropertyValue);
        
        /// <summary>
        /// Get the property group id of the specified property view. Can be NULL.
        /// </summary>
        /// <param name="propertyId"></param>
        /// <returns></returns>
        string GetPropertyPropertyValueGroupId(string propertyId);

        bool IsCurrentItemParentItem();

        string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer);

        /// <summary>
        /// itemCount is null when only the single item at itemIndex changed; otherwise it gives how
        /// many rows starting at itemIndex need refreshing.
        /// </summary>
        void OnAfterItemAdded(string itemId, int itemIndex, int? itemCount);
        void OnAfterItemUpdated(string itemId,int itemIndex, int? itemCount);

        /// <summary>
        /// Selects the item whose barcode matches the scanned value; views show a selection dialog
        /// when several items match, or a not-found dialog when none match.
        /// </summary>
        void JumpToBarcodeMatch(string scannedValue);

        /// <summary>
        /// Call before OpenRefineDialog so the dialog starts from the current refinement state.
        /// </summary>
        void PrepareOpenRefineDialog();
        string ItemNavigationDisplayNameForCurrentItem();
    }
}
