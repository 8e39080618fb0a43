/*
 * Drives the overview grid of a sheet: data work goes to SheetItemLoader from the base presenter,
 * while the grid handed in on resume is kept as ActiveObservationOverviewView and receives the
 * results. On create and on resume the loader is created if missing and bound to the view's sheet.
 * Resume also switches the loader into overview mode and either loads items in the background or
 * reuses items already loaded. Base-class hooks for added, updated and deleted items, barcode
 * scans, Bluetooth and photos are forwarded to that view, and mostly skipped or logged when none
 * is set. A single pinned row is tracked by item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;


namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationOverviewPresenter : ObservationPresenterBase, IObservationOverviewPresenter
    {
        /// <summary>
        /// Id of the pinned row, or null when nothing is pinned; toggled by OnPinButtonClicked.
        /// </summary>
        private string _currentlyPinnedItemId;

        protected IObservationOverviewView ActiveObservationOverviewView { get; private set; }

        /// <summary>
        /// Null while the sort order is Default, so a column is reported as sorted only when an
        /// explicit sort is active.
        /// </summary>
        public string SortedPropertyId => SheetItemLoader.SortOptions.SortOrder != SortOrder.Default
            ? SheetItemLoader.SortOptions.SortPropertyId
            : null;

        /// <summary>
        /// The overview view doubles as the Bluetooth target of the base presenter, so it is null
        /// before the first resume and after destroy.
        /// </summary>
        public override IHasBluetoothDeviceSelectorOptionView ActiveBluetoothView => ActiveObservationOverviewView;

        public string CurrentlyPinnedItemId => _currentlyPinnedItemId;
        /// <summary>
        /// Set from outside; while true, barcode matches are ignored by JumpToBarcodeMatchImpl.
        /// </summary>
        public bool IsDialogOpened { get; set; }

        public ObservationOverviewPresenter(string contextId) : base(contextId)
        {
        }

        public ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item)
        {
            return SheetItemLoader.GetObservationOverviewItemValues(properties, item);
        }

        /// <summary>
        /// Looks the pinned id up in the unrefined ListViewSheetItems, so a pinned row is still
        /// returned while refinement hides it; the result carries an empty values list.
        /// </summary>
        public ObservationOverviewItem GetPinnedRowOverviewItem()
        {
            if (string.IsNullOrEmpty(_currentlyPinnedItemId))
                return null;

            var pinnedItem = SheetItemLoader.ListViewSheetItems.FirstOrDefault(lvsi => lvsi.Item.ItemId == _currentlyPinnedItemId);
            if (pinnedItem == null)
                return null;

            return CreateObservationOverviewItem(pinnedItem);
        }

        public void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
        {
            // Keeps only the loader's properties whose ids the view asks for, in the loader's
            // order, then builds one overview row per refined item.
            var propertiesForView = SheetItemLoader.Properties.Where(p => view.PropertyIds.Contains(p.PropertyId)).ToList();
            var itemValues = GetValuesForPropertiesForView(propertiesForView);
            view.SetProperties(propertiesForView, itemValues);
        }

        private List<ObservationOverviewItem> GetValuesForPropertiesForView(List<SheetPropertyView> propertiesForView)
        {
            var itemValues = new List<ObservationOverviewItem>();
            // One entry per item in RefinedListViewSheetItems, in the same order, so entry
            // positions match row positions of the refined list.
            foreach (var listViewSheetItem in SheetItemLoader.RefinedListViewSheetItems)
            {
                var resultItem = CreateObservationOverviewItem(listViewSheetItem, propertiesForView);
                itemValues.Add(resultItem);
            }

            return itemValues;
        }

        public void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
        {
            var propertiesForView = SheetItemLoader.Properties.Where(p => view.PropertyIds.Contains(p.PropertyId)).ToList();
            var itemValues = GetValuesForPropertiesForView(propertiesForView);

            // Same rule as SortedPropertyId: no sort column is reported for the Default order.
            var sortedPropertyIdOrNull = SheetItemLoader.SortOptions.SortOrder == SortOrder.Default
                ? null
                : SheetItemLoader.SortOptions.SortPropertyId;
            view.RefreshValuesForView(itemValues, sortedPropertyIdOrNull);
        }

        /// <summary>
        /// Copies the item id and the parent and subitem flags; ObservationOverviewValues starts
        /// empty either way, with capacity reserved for one value per property when a property list
        /// is given.
        /// </summary>
        private static ObservationOverviewItem CreateObservationOverviewItem(ListViewSheetItem listViewSheetItem, List<SheetPropertyView> propertiesForView = null)
        {
            var resultItem = new ObservationOverviewItem()
            {
                ItemId = listViewSheetItem.Item.ItemId,
                IsParentItem = listViewSheetItem.Item.IsParentItem,
                IsSubitem = listViewSheetItem.Item.IsSubitem,
                ObservationOverviewValues = propertiesForView == null
                    ? new List<ObservationOverviewValue>()
                    : new List<ObservationOverviewValue>(propertiesForView.Count)
            };
            return resultItem;
        }

        public void JumpToNextMatch(IObservationOverviewView view, string searchTerm)
        {
            // Empty or whitespace-only terms do nothing and show no dialog.
            if (string.IsNullOrWhiteSpace(searchTerm))
                return;

            // FindNextListViewSheetItemsMatch comes from the base presenter; null leads to the
            // not-found dialog, otherwise the match is selected and scrolled to.
            var match = FindNextListViewSheetItemsMatch(searchTerm);
            if (match == null)
            {
                view.ShowItemNotFoundDialog("Search", $"No item found matching '{searchTerm}'", "OK");
                return;
            }

            NavigateToObservationOverviewViewItem(view, match);
        }

        public void LoadPropertyValuesForItemRange(IObservationOverviewView view, int firstVisisbleItemPosition, int lastVisibleItemPosition)
        {
            // Loads a window of 10 rows beyond each edge of the visible range, clamped to the
            // refined list. Example: visible 5..15 with 100 items gives start 0 and end 25. With
            // stale positions, e.g. visible 20..30 but only 8 items, end becomes 7 and start 10.
            var visibleItemCount = lastVisibleItemPosition - firstVisisbleItemPosition;
            var startIndex = Math.Max(firstVisisbleItemPosition - 10, 0);
            var endIndex = Math.Min(lastVisibleItemPosition + 10, SheetItemLoader.RefinedListViewSheetItems.Count - 1);

            // User might have dragged the slider to the bottom of the sheet
            // --> make sure that we have a full page loaded 
            if (endIndex < startIndex)
            {
                // Continuing that example, start becomes max(7 - 10 - 10, 0) = 0, so rows 0..7 are
                // loaded; with an empty list end is -1 and start 0.
                startIndex = Math.Max(endIndex - visibleItemCount - 10, 0);
            }

            SheetItemLoader.LoadPropertyValuesAndPhotosForItems(view, startIndex, endIndex);
        }

        public void OnCreateObservationOverviewView(IObservationOverviewView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.ObserveGrid);

            // The loader must exist before InitializeSheetIfNeeded uses it, and the cache is
            // cleared only after the loader is bound to the view's sheet.
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
            InitializeSheetIfNeeded(view);
            SheetItemLoader.ClearCache();

            Log.Debug(m => m(nameof(OnCreateObservationOverviewView)));
        }

        public void OnDestroyObservationOverviewView(IObservationOverviewView view)
        {
            Log.Debug(m => m(nameof(OnDestroyObservationOverviewView)));
            // Only the view reference is dropped; loader state, selection and the pinned id stay,
            // and most forwarded hooks become no-ops or warnings until the next resume.
            ActiveObservationOverviewView = null;
        }

        public void OnPauseObservationOverviewView(IObservationOverviewView view)
        {
        }

        public void OnResumeObservationOverviewView(IObservationOverviewView view, string selectedItemId)
        {
            Log.Debug(m => m(nameof(OnResumeObservationOverviewView)));

            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
            InitializeSheetIfNeeded(view);
            // Stored before the title update, which reaches the view only through
            // ActiveObservationOverviewView and would otherwise do nothing on the first resume.
            ActiveObservationOverviewView = view;

            UpdateSheetDisplayNameAndDescriptionImpl();

            // Overview mode stays on until OnObservationViewReturnedFromOverview turns it off.
            SheetItemLoader.IsOverview = true;

            try
            {
                Log.Debug(m => m("OnResumeObservationItemsView"));

                // The emptiness test uses the unrefined list; when it is empty, RunInBackground
                // gets three steps: show a loading dialog, load the sheet's items, then apply them
                // and dispose the dialog.
                if (!SheetItemLoader.ListViewSheetItems.Any())
                {
                    Log.Info(m => m("OnResumeObservationItemsView - ListViewSheetItems not set, start loading async"));

                    // Captured so the completion step can dispose the dialog created by the first
                    // step.
                    ILoadingItemsDialog dialog = null;
                    view.RunInBackground(() =>
                    {
                        dialog = view.ShowLoadingItemsDialog();
                    },
                    () => InitializeItemsForSheetBackgroundTask(view.SheetId),
                    listViewSheetItems =>
                    {
                        ObservationOverviewViewAfterItemsLoaded(view, listViewSheetItems, selectedItemId);
                        Log.Info(m => m("[InitializeItemsForSheet] finished setting items [thread: {0}]", Thread.CurrentThread.ManagedThreadId));

                        dialog.Dispose();
                    });
                }
                else
                {
                    // Items already loaded are shown from the refined list without a loading
                    // dialog.
                    ObservationOverviewViewAfterItemsLoaded(view, SheetItemLoader.RefinedListViewSheetItems, selectedItemId);
                }
            }
            catch (Exception e)
            {
                // Errors raised here are logged and rethrown with their original stack trace.
                Log.Error(m => m("OnResumeObservationItemsView error"), e);
                throw;
            }
        }

        private void InitializeSheetIfNeeded(IObservationOverviewView view)
        {
            // Rebinds the loader when no sheet is loaded yet or the view shows a different sheet;
            // the same sheet id leaves the loaded state untouched.
            if (Sheet == null || Sheet.SheetId != view.SheetId)
            {
                SheetItemLoader.InitializeForSheetId(view.UserId, view.SheetId);
            }
        }

        public void OnObservationViewReturnedFromOverview(IRefinableView view)
        {
            // Overview mode is cleared before the null check, so it is off even when the call
            // throws.
            SheetItemLoader.IsOverview = false;

            if (view == null)
                throw new ArgumentNullException(nameof(view));

            // Hands the current refined list back to the returning view.
            view.OnRefineItemsFinished(SheetItemLoader.RefinedListViewSheetItems, 0, false, null);
        }

        private void ObservationOverviewViewAfterItemsLoaded(IObservationOverviewView view, List<ListViewSheetItem> listViewSheetItems, string selectedItemId)
        {
            // The selection is applied before FindSelectedItemIndex so the initial index reflects
            // the requested item; a null or empty id keeps the loader's current selection.
            if (!string.IsNullOrEmpty(selectedItemId))
                SheetItemLoader.SetSelectedListViewSheetItem(selectedItemId);

            var selectedIndex = FindSelectedItemIndex();
            view.SetItems(listViewSheetItems, selectedIndex);
            view.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            view.SetFilterButtonActive(SheetItemLoader.IsFilterActive);
            view.SetPropertyRefinementButtonActive(SheetItemLoader.IsPropertyRefinementActive);

            // The hint mentions subitems only when IsAddSubitemsSupported is true.
            var searchTitle = IsAddSubitemsSupported
                ? $"Search {Translator.Translate(TranslatorConstants.Items)} & {Translator.Translate(TranslatorConstants.Subitems)}"
                : $"Search {Translator.Translate(TranslatorConstants.Items)}";
            view.SetSearchHint(searchTitle);
        }

        protected override void ShowFullScreenImageImpl(string photoId, string photoPath, bool deleteAllowed)
        {
            ActiveObservationOverviewView?.ShowFullScreenImage(photoId, photoPath, deleteAllowed);
        }

        protected override bool HideKeyboardImpl()
        {
            return false;
        }

        public void SetSelectedListViewSheetItemForOverview(string itemId)
        {
            // Ids not in the refined list are ignored; a found item becomes the loader's selection
            // even with no active view, and the row index and footer are updated only when one
            // exists.
            var item = SheetItemLoader.RefinedListViewSheetItems.FirstOrDefault(i => i.Item.ItemId == itemId);
            if (item == null)
                return;

            SheetItemLoader.SelectedListViewSheetItem = item;

            if (ActiveObservationOverviewView == null)
                return;

            var selectedIndex = SheetItemLoader.RefinedListViewSheetItems.IndexOf(SheetItemLoader.SelectedListViewSheetItem);
            ActiveObservationOverviewView.SetSelectedRowIndex(selectedIndex);
            ActiveObservationOverviewView.UpdateItemInfoFooter(true);
        }

        protected override void UpdateRefineButtonText()
        {
            if (ActiveObservationOverviewView != null)
                ActiveObservationOverviewView.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            else
                Log.Warn(m => m("active observation overview view not set"));
        }

        protected override void AfterItemDeletedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult deleteResult)
        {
            if (ActiveObservationOverviewView != null)
            {
                // Scrolls to the row of the reported item id in the refined list once the base
                // presenter has handled the delete.
                var index = SheetItemLoader.RefinedListViewSheetItems.FindIndex(lvsi => lvsi.Item.ItemId == deleteResult.ItemId);
                ActiveObservationOverviewView.JumpToItem(index);
            }
            else
                Log.Warn(m => m("active observation overview view not set"));
        }

        protected override void AfterItemUpdatedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult result)
        {
            if (ActiveObservationOverviewView != null)
            {
                // Redraws the changed range first, then scrolls to the item's row only if the item
                // is still in the refined list.
                ActiveObservationOverviewView.NotifyItemsChanged(result.Index, result.UpdatedItemCount);

                var rowPosition = RefinedListViewSheetItems.FindIndex(lvsi => lvsi.Item.ItemId == result.ItemId);
                if (rowPosition >= 0)
                    ActiveObservationOverviewView.JumpToItem(rowPosition);
                else
                    Log.Warn(m => m("updated item index not found"));
            }
            else
                Log.Warn(m => m("active observation overview view not set"));
        }

        protected override void AfterItemAddedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult result)
        {
            // Copied to a local so the insertion callback keeps using this view even if the active
            // view is replaced or cleared before it runs; a negative Index is silently skipped.
            var observationView = ActiveObservationOverviewView;
            if (observationView != null)
            {
                if (result.Index >= 0)
                {
                    // Selection and scrolling wait until the view signals that the insertion is
                    // done.
                    observationView.NotifyItemInserted(SheetItemLoader.RefinedListViewSheetItems, result.Index, () =>
                    {
                        SetSelectedListViewSheetItemForOverview(result.ItemId);
                        observationView.JumpToItem(result.Index);
                    });
                }
            }
            else
                Log.Warn(m => m("active observation overview view not set"));
        }

        public bool OnPropertyDialogClosed(int rowPosition, string propertyId)
        {
            // While the current item has value errors nothing is persisted and false is returned;
            // otherwise values are persisted before the view redraws the edited cell and the
            // footer.
            if (CurrentItemHasValueErrors())
                return false;

            SheetItemLoader.PersistPropertyValues();

            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.OnPropertyDialogClosed();
                ActiveObservationOverviewView.RefreshItemAtIndex(rowPosition, propertyId);
                ActiveObservationOverviewView.UpdateItemInfoFooter(true);
            }

            return true;
        }

        protected override void ShowCorrectPropertiesForSelectedItem()
        {
            // Not needed (and not wanted) for overview / lets do nothing
        }

        protected override void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction)
        {
            ActiveObservationOverviewView?.ShowBluetoothErrorMessage(message, actionText, buttonAction);
        }

        protected override void OnBluetoothDeviceDisconnectedImpl()
        {
            ActiveObservationOverviewView?.OnBluetoothDeviceDisconnected();
        }

        protected override void OnBluetoothDeviceConnectedImpl(ObservationBluetoothDevice device)
        {
            ActiveObservationOverviewView?.OnBluetoothDeviceConnected(device);
        }

        protected override void JumpToBarcodeMatchImpl(JumpToBarcodeMatchResult matchResult)
        {
            // Scans are ignored with no view or while a dialog is open; no match shows not-found;
            // matches outside the filter need confirmation, after which they are added to the
            // filter and navigation waits until refinement completes.
            var view = ActiveObservationOverviewView;
            if (view == null)
                return;

            if (IsDialogOpened)
                return;

            if (!matchResult.Items.Any())
            {
                view.ShowItemNotFoundDialog("Scan barcode", $"No {Translator.Translate(TranslatorConstants.Items)} found with barcode '{matchResult.Barcode}'", "OK");
                return;
            }

            if (matchResult.ItemsAreNotInFilter)
            {
                view.ShowMessageDialog("Scan barcode",
                    $"Only {Translator.Translate(TranslatorConstants.Items)} ({matchResult.Items.Count}) found that are currently not in your filter. Do you want to add {matchResult.Items.Count} {Translator.Translate(TranslatorConstants.Items)} to your filter?",
                    "Add to filter and continue", "Cancel",
                    () =>
                    {
                        AddItemsToFilter(matchResult.Items);
                        OnRefineCompleted(view, () => NavigateToBarcodeResult(view, matchResult));                        
                    });
                return;
            }

            NavigateToBarcodeResult(view, matchResult);
        }

        private void NavigateToBarcodeResult(IObservationOverviewView view, JumpToBarcodeMatchResult result)
        {
            // One match is jumped to directly; several open a selection dialog listing them along
            // with the barcode.
            if (result.Items.Count == 1)
            {
                NavigateToObservationOverviewViewItem(view, result.Items[0]);
            }
            else
            {
                ActiveObservationOverviewView.ShowItemSelectionDialog(result.Items, result.Barcode);
            }
        }

        public void NavigateToObservationOverviewViewItem(IObservationOverviewView view, ListViewSheetItem item)
        {
            // The selection is set before jumping; the row index comes from the refined list.
            SheetItemLoader.SelectedListViewSheetItem = item;
            view.JumpToItem(SheetItemLoader.RefinedListViewSheetItems.IndexOf(item));
        }

        protected override void HandleSelectedItemFromDialogImpl(IItemSelectionDialog dialog, ListViewSheetItem item)
        {
            if (ActiveObservationOverviewView != null)
            {
                NavigateToObservationOverviewViewItem(ActiveObservationOverviewView, item);
            }

            // The dialog is closed even when no view is active.
            dialog.CloseDialog();
        }

        protected override void ShowCurrentItemValueErrorsMessageToUser(string title, string message)
        {
            // ReopenLastPropertyDialog is passed as the message's callback.
            ActiveObservationOverviewView?.ShowMessageToUser(title, message, ReopenLastPropertyDialog);
        }

        public void ReopenLastPropertyDialog()
        {
            ActiveObservationOverviewView?.ReopenDialog();
        }

        protected override void RefreshViewsAfterPhotosChangedImpl()
        {
            ActiveObservationOverviewView?.RefreshViewsAfterPhotosChangedWhenDialogIsVisisble();
        }

        public override void UpdateSheetDisplayNameAndDescriptionImpl()
        {
            ActiveObservationOverviewView?.SetTitleAndSubtitle(GetSheetDisplayName(Sheet), GetSheetDescription(Sheet));
        }

        public override void OnEditSheetClickedImpl()
        {
            ActiveObservationOverviewView?.OpenEditSheetDialog();
        }

        public override void OnPropertyValueScanned(string scannedValue)
        {
            ActiveObservationOverviewView?.OnPropertyValueScanned(scannedValue);
        }

        public void OnPinButtonClicked()
        {
            // Toggles pinning: with nothing pinned, the loader's selected item is pinned if it
            // exists in the unrefined list, otherwise the id is reset and nothing changes; with a
            // row pinned, it is unpinned.
            if (_currentlyPinnedItemId == null)
            {
                _currentlyPinnedItemId = SheetItemLoader.SelectedItemId;

                var selectedItem = SheetItemLoader.ListViewSheetItems.FirstOrDefault(i => i.Item.ItemId == _currentlyPinnedItemId);
                if (selectedItem == null)
                {
                    _currentlyPinnedItemId = null;
                    return;
                }

                ActiveObservationOverviewView.OnRowPinned(selectedItem);
            }
            else
            {
                _currentlyPinnedItemId = null;
                ActiveObservationOverviewView.UnpinPinnedRow();
            }
        }

    }
}
