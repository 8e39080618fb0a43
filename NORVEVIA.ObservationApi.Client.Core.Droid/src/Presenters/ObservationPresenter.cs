/*
 * Coordinates one observation screen, its item list view and its property list view around a
 * shared sheet item loader that holds the sheet, its items, the current selection and the property
 * values. Each view registers itself on resume and is cleared on pause or destroy, and most
 * handlers log a warning and do nothing when the view they need is not active. When the loader has
 * no items or holds a different sheet, items are loaded in the background behind a loading dialog.
 * Item clicks, next and previous, search, barcode matches, dialog selections and add, update or
 * delete results all end in NavigateToItem. NavigateToItem checks and saves the current values,
 * moves the selection, loads the new item's values and photos, and refreshes the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using static NORVEVIA.ObservationApi.Client.Core.ObservationSheetItemsLoader;
using IObservationPresenter = NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters.IObservationPresenter;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class ObservationPresenter : ObservationPresenterBase, IObservationPresenter
    {
        /// <summary>
        /// Items view stored by PreJumpToBarcodeMatch before a camera scan, so that
        /// JumpToBarcodeMatchImpl still has a view to show dialogs on when no items view is active.
        /// It is reset to null once the scan result has been handled or its dialog dismissed.
        /// </summary>
        private IObservationItemsView _itemsViewForCameraScan;

        public SheetPropertyView[] Properties => SheetItemLoader.Properties;

        /// <summary>
        /// Set in OnResumeObservationView and cleared in OnDestroyObservationView; it is also the
        /// view that receives Bluetooth callbacks through ActiveBluetoothView.
        /// </summary>
        protected IObservationView ActiveObservationView { get; set; }
        /// <summary>
        /// Holds a view only between OnResumeObservationItemsView and the next pause or destroy of
        /// that view.
        /// </summary>
        protected IObservationItemsView ActiveObservationItemsView { get; private set; }
        public override IHasBluetoothDeviceSelectorOptionView ActiveBluetoothView => ActiveObservationView;
        /// <summary>
        /// Null while no properties view is resumed, so property list refreshes update the loader
        /// but push nothing to a view.
        /// </summary>
        protected IObservationPropertiesView ActiveObservationPropertiesView { get; private set; }
        public bool AutoFocusOnFirstProperty => ObservationApiContext.Settings.AutoFocusOnFirstProperty;


        public ObservationPresenter(string contextId) : base(contextId)
        {
        }

 

        /// <summary>
        /// Leaving is allowed only when the current item has no value errors.
        /// </summary>
        public bool OnLeave()
        {
            return !CurrentItemHasValueErrors();
        }

        public void OnCreateObservationItemsView(IObservationItemsView view)
        {
            Log.Debug(m => m("OnCreateObservationItemsView"));

            // Drops any earlier selection; OnAfterListViewSheetItemsSet later calls
            // EnsureValidListViewSheetItemIsSelected to pick one once the list is filled.
            SheetItemLoader.SelectedListViewSheetItem = null;
        }

        public void OnCreateObservationView(IObservationView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Observe);
            // The loader must exist before InitializeSheetIfNeeded reads Sheet and calls
            // SheetItemLoader.
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
            InitializeSheetIfNeeded(view);
        }

        /// <summary>
        /// Reinitializes the loader only when no sheet is loaded or the view shows a different
        /// sheet id, for example a view for sheet B while the loader still holds sheet A.
        /// </summary>
        private void InitializeSheetIfNeeded(IObservationView view)
        {
            // create sheet item loader if not exists
            // we need this for restarting the app in the observation view
            if (Sheet == null || Sheet.SheetId != view.SheetId)
            {
                SheetItemLoader.InitializeForSheetId(view.UserId, view.SheetId);
            }
        }

        public void OnResumeObservationView(IObservationView view)
        {
            Log.Debug(m => m("OnResumeObservationView"));
          
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
            InitializeSheetIfNeeded(view);

            // Must be set before the title update below, which writes through
            // ActiveObservationView and silently skips when it is null.
            ActiveObservationView = view;

            UpdateSheetDisplayNameAndDescriptionImpl();

            // Marks the loader as serving this view rather than the grid overview;
            // OnObservationViewReturnedFromOverview resets it the same way.
            SheetItemLoader.IsOverview = false;

            try
            {
                // this is false e.g. when restoring the app in the observation view.
                // In that case, the sheet itemloader will reload everything.
                if (!SheetItemLoader.ListViewSheetItems.Any()
                    || Sheet == null
                    || Sheet.SheetId != view.SheetId)
                {
                    Log.Info(m => m("OnResumeObservationView - ListViewSheetItems not set, start loading async"));

                    ILoadingItemsDialog dialog = null;
                    // Three delegates are passed: one that shows the loading dialog, the
                    // background load of the items for the view's sheet, and a completion step
                    // that receives the loaded items. The dialog local is assigned by the first
                    // delegate and disposed by the last, so the completion step relies on the
                    // first having run.
                    view.RunInBackground(
                        () =>
                        {
                            dialog = view.ShowLoadingItemsDialog();
                        },
                        () => InitializeItemsForSheetBackgroundTask(view.SheetId),
                        (listViewSheetItems) =>
                        {
                            Log.Info(m => m("[InitializeItemsForSheet] finished setting items [thread: {0}]",
                                System.Threading.Thread.CurrentThread.ManagedThreadId));
                            view.SetItems(listViewSheetItems);

                            // Syncs the filter button with the loader's filter state after the
                            // items arrive.
                            view.SetFilterButtonActive(SheetItemLoader.IsFilterActive);

                            // The filter dialog opens automatically only when the setting asks for
                            // it, this is the first sheet, and no filter is already active.
                            if (ObservationApiContext.Settings.ShowItemsFilterOnOpeningSheet
                                && view.IsFirstSheet
                                && !SheetItemLoader.IsFilterActive)
                            {
                                view.OpenItemFilterDialog();
                            }

                            dialog.Dispose();
                        }
                    );
                }
            }
            catch (Exception e)
            {
                // Logs the failure and rethrows it unchanged, so the caller still sees the
                // original exception.
                Log.Error(m => m("OnResumeObservationView error"), e);
                throw;
            }

            Log.Info(m => m("Observation view resumed for sheet '{0}'. [{1}]", Sheet.DisplayName,
                System.Threading.Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Edits are read back from the view before persisting, so the values the user typed last
        /// are included in what the loader saves.
        /// </summary>
        public void OnPauseObservationView(IObservationView view)
        {
            
            view.UpdatePropertyValues();
           
            SheetItemLoader.PersistPropertyValues();
        }


        /// <summary>
        /// Releases the loader; OnCreateObservationView and OnResumeObservationView create it again
        /// through CreateSheetItemLoaderIfNotExists.
        /// </summary>
        public void OnDestroyObservationView(IObservationView view)
        {
            ActiveObservationView = null;
            ObservationApiContext.CleanupSheetItemLoader();
        }

        /// <summary>
        /// Hands the refined items and the index of the selected item back to the view, so the list
        /// can show the same position it had before the overview was opened.
        /// </summary>
        public void OnObservationViewReturnedFromOverview(IRefinableView view)
        {
            SheetItemLoader.IsOverview = false;
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            view.OnRefineItemsFinished(SheetItemLoader.RefinedListViewSheetItems, FindSelectedItemIndex(), false, null);
        }

        /// <summary>
        /// The click navigates through the observation view, not through the items view that raised
        /// it.
        /// </summary>
        public void OnListViewSheetItemClick(IObservationItemsView view, ListViewSheetItem item)
        {
            NavigateToItem(ActiveObservationView, item);
        }

        /// <summary>
        /// Brings the refine, property refinement and filter buttons in line with the loader each
        /// time the list view comes back.
        /// </summary>
        public void OnResumeObservationItemsView(IObservationItemsView view)
        {
            ActiveObservationItemsView = view;
            view.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            view.SetPropertyRefinementButtonActive(SheetItemLoader.IsPropertyRefinementActive);
            view.SetFilterButtonActive(SheetItemLoader.IsFilterActive);
        }

        public void OnPauseObservationItemsView(IObservationItemsView view)
        {
            Log.Debug(m => m("OnPauseObservationItemsView"));

            // Pause expects the view to still be registered; a warning here means pause ran twice
            // or ran without a resume.
            if (ActiveObservationItemsView == null)
            {
                Log.Warn(m => m("ActiveObservationItemsView already cleared"));
            }

            ActiveObservationItemsView = null;
        }

        public void OnDestroyObservationItemsView(IObservationItemsView view)
        {
            Log.Debug(m => m("OnDestroyObservationItemsView ({0})", LogUtils.ToDisplayString(view.SheetId)));
            // Destroy expects pause to have cleared the view already; the field is cleared either
            // way.
            if (ActiveObservationItemsView != null)
            {
                Log.Warn(m => m("ActiveObservationItemsView not yet cleared"));
            }

            ActiveObservationItemsView = null;
        }

        public void OnResumeObservationPropertiesView(IObservationPropertiesView view)
        {
            Log.Debug(m => m("OnResumeObservationPropertiesView"));
            ActiveObservationPropertiesView = view;

            // With no selected item there are no property values to list, so the refresh is
            // skipped.
            if (SheetItemLoader.SelectedListViewSheetItem != null)
            {
                RefreshPropertiesList();
            }
            
        }

        public void OnPauseObservationPropertiesView(IObservationPropertiesView view)
        {
            Log.Debug(m => m("OnPauseObservationPropertiesView"));
            ActiveObservationPropertiesView = null;
        }

        public void NavigateToNextObservationItem()
        {
            // Stepping through an empty refined list is refused with a warning instead of asking
            // the loader for a neighbour.
            if (SheetItemLoader.RefinedListViewSheetItems.Any())
            {
                NavigateToItem(ActiveObservationView, SheetItemLoader.GetNextItemListViewSheetItem());
            }
            else
            {
                Log.Warn(m => m("NavigateToNextObservationItem - trying to navigate in an empty sheetitem list"));
            }
        }

        public void NavigateToPreviousObservationItem()
        {
            if (SheetItemLoader.RefinedListViewSheetItems.Any())
            {
                NavigateToItem(ActiveObservationView, SheetItemLoader.GetPreviousItemListViewSheetItem());
            }
            else
            {
                Log.Warn(m => m("NavigateToPreviousObservationItem - trying to navigate in an empty sheetitem list"));
            }
        }

        protected override bool HideKeyboardImpl()
        {
            // Returns false when no observation view is active, otherwise whatever the view
            // reports.
            return ActiveObservationView?.HideKeyboardAndClearFocus() ?? false;
        }

        public void OnAfterListViewSheetItemsSet(IObservationItemsView view)
        {
            if (ActiveObservationView == null)
            {
                Log.Warn(m => m("OnAfterListViewSheetItemsSet - active observation view is null"));
                return;
            }

            // Makes sure the selection points to an item that exists before navigating to it.
            // Navigation here uses save = true, so the current values are checked and read from
            // the view first.
            SheetItemLoader.EnsureValidListViewSheetItemIsSelected();

            if (SheetItemLoader.SelectedListViewSheetItem != null)
            {
                NavigateToItem(ActiveObservationView, SheetItemLoader.SelectedListViewSheetItem);
            }

            // Counts the refined list, or 0 when the loader has none, so the label still shows a
            // number.
            var numberOfItems = SheetItemLoader.RefinedListViewSheetItems?.Count ?? 0;
            SetNumberOfItemsText(view, numberOfItems);
        }

        /// <summary>
        /// Unlike OnAfterListViewSheetItemsSet, missing state throws here instead of logging a
        /// warning.
        /// </summary>
        public void OnAfterReloadListViewSheetItems(IObservationItemsView view)
        {
            if (SheetItemLoader == null)
            {
                throw new ApplicationException("SheetItemLoader is null");
            }

            if (ActiveObservationView == null)
            {
                throw new ApplicationException("ActiveObservationView is null");
            }

            SheetItemLoader.EnsureValidListViewSheetItemIsSelected();

            if (SheetItemLoader.SelectedListViewSheetItem != null)
            {
                // save: false skips the value check and does not read values back from the view;
                // NavigateToItem still calls PersistPropertyValues.
                NavigateToItem(ActiveObservationView,
                    SheetItemLoader.SelectedListViewSheetItem,
                    save: false);
            }

            SetNumberOfItemsText(view, SheetItemLoader.RefinedListViewSheetItems.Count);
        }

        /// <summary>
        /// Builds the count label from the translated item and subitem words. With 12 items, Both
        /// refinement and subitem support the label is "12 " + items word + " &amp; " + subitems
        /// word. With Both but no subitem support, the else branch gives "12 " + items word.
        /// </summary>
        private void SetNumberOfItemsText(IObservationItemsView view, int numberOfItems)
        {
            var subitemsText = "";
            var messageItems = Translator.Translate(TranslatorConstants.Items);
            var messageSubitems = Translator.Translate(TranslatorConstants.Subitems);
            if (SheetItemLoader.ItemRefinement == ItemRefinement.Both && IsAddSubitemsSupported)
            {
                subitemsText = messageItems + " & " + messageSubitems;
            }
            else if (SheetItemLoader.ItemRefinement == ItemRefinement.Subitems)
            {
                subitemsText = messageSubitems;
            }
            else
            {
                subitemsText = messageItems;
            }

            view.SetNumberOfItemsText(string.Format("{0} {1}", numberOfItems,
                subitemsText));
        }


        public void OnResignActivation()
        {
            Log.Info(m => m("ObservationPresenter - OnResignActivation"));
            // Acts only when both a view and a loader exist. It hides the keyboard, then reuses
            // the pause path so pending edits are read and persisted.
            if (ActiveObservationView != null && SheetItemLoader != null)
            {
                HideKeyboard();
                OnPauseObservationView(ActiveObservationView);
            }
        }

        private void RefreshActiveObservationItemsView()
        {
            if (ActiveObservationItemsView == null)
            {
                Log.Warn(m => m("RefreshActiveObservationItemsView - active observation items view not set"));
                return;
            }

            // Redraws the list rows, for example to show the values just persisted for the item
            // being left.
            ActiveObservationItemsView.NotifyListViewDataSetChanged();
        }

        public void NavigateToGridOverview(IObservationView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            // The overview stays closed while the current item has value errors.
            if (CurrentItemHasValueErrors())
                return;
            
            view.OpenObservationOverviewForCurrentSheet();
        }


        protected override void UpdateRefineButtonText()
        {
            if (ActiveObservationView == null)
            {
                Log.Warn(m => m("active observation view not set"));
                return;
            }

            // The refine and filter button states are pushed to the observation view itself, not
            // to the items view.
            ActiveObservationView.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            ActiveObservationView.SetFilterButtonActive(SheetItemLoader.IsFilterActive);
        }

        protected override void AfterItemDeletedImpl(ListViewSheetItemActionResult deleteResult)
        {
            if (ActiveObservationView == null)
            {
                Log.Warn(m => m("active observation view not set"));
                return;
            }

            // NavigateToItem with an id does nothing when the id is no longer in the refined list.
            NavigateToItem(ActiveObservationView, deleteResult.ItemId);
        }

        protected override void AfterItemUpdatedImpl(ListViewSheetItemActionResult result)
        {
            if (ActiveObservationView == null)
            {
                Log.Warn(m => m("active observation view not set"));
                return;
            }

            // The changed row range is reported to the view before navigating, so the view has the
            // updated rows before it moves.
            ActiveObservationView.NotifyItemsChanged(result.Index, result.UpdatedItemCount);
            NavigateToItem(ActiveObservationView, result.ItemId);
        }

        protected override void AfterItemAddedImpl(ListViewSheetItemActionResult result)
        {
            // Taken into a local so the insertion callback navigates on the same view even if
            // ActiveObservationView changes before the callback runs.
            IObservationView observationView = ActiveObservationView;
            if (observationView == null)
            {
                Log.Warn(m => m("active observation view not set"));
                return;
            }

            // A negative index means the new item has no position in the refined list, so nothing
            // is inserted and no navigation happens.
            if (result.Index < 0)
                return;

            // Navigation is passed as a callback, so it runs only when the view calls it after
            // inserting the row.
            observationView.NotifyItemInserted(SheetItemLoader.RefinedListViewSheetItems, result.Index,
                () => NavigateToItem(observationView, result.ItemId));
        }

        /// <summary>
        /// These three members pass the loader's collections and its items-ready subject through
        /// unchanged.
        /// </summary>
        public List<v_SheetItem> SheetItems => SheetItemLoader.SheetItems;
        public List<Item> Items => SheetItemLoader.Items;
        public BehaviorSubject<bool> OnItemsReady => SheetItemLoader.OnItemsReady;

        public string GetSubtitleText(IObservationItemsView view, Item selectedItem)
        {
            User user;
            // The user is read inside a short-lived context that is disposed before the text is
            // built. The result is the username, a comma and a space, then the item's display
            // name.
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                user = dbContext.GetUser(view.UserId);
            }

            return user.Username + ", " + selectedItem.DisplayName;
        }

        protected override void HandleSelectedItemFromDialogImpl(IItemSelectionDialog dialog,
            ListViewSheetItem item)
        {
            if (ActiveObservationView != null)
            {
                NavigateToItem(ActiveObservationView, item);
            }

            // The dialog is closed even when no observation view is active and no navigation took
            // place.
            dialog.CloseDialog();
        }

        public bool CanLeaveObservationView()
        {
            return !CurrentItemHasValueErrors();
        }

        public void NavigateToItem(IObservationView view, string itemId, bool save = true)
        {
            // Only items in the refined list can be reached by id; the first item with a matching
            // id wins, and an unknown id is ignored without logging.
            var listViewSheetItem = RefinedListViewSheetItems.FirstOrDefault(lvsi => lvsi.Item.ItemId == itemId);
            if (listViewSheetItem == null)
            {
                return;
            }

            NavigateToItem(view, listViewSheetItem, save);
        }

        /// <summary>
        /// All navigation goes through here. The order of steps matters: values are read from the
        /// view and persisted while the old item is still selected, so they are stored for that
        /// item. Only then does the selection change and the new item's values and photos load.
        /// Throws on a null item, view or loader.
        /// </summary>
        public void NavigateToItem(IObservationView view, ListViewSheetItem listViewSheetItem, bool save = true)
        {
            if (listViewSheetItem == null)
            {
                throw new ArgumentNullException(nameof(listViewSheetItem));
            }

            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (SheetItemLoader == null)
            {
                throw new NullReferenceException("SheetItemLoader is null");
            }

            Log.Debug(m => m("NavigateToItem - navigating to item '{0}'...", listViewSheetItem.Item.DisplayName));
            // Everything inside the block is timed for the debug log, including the early return
            // on value errors.
            using (LogUtils.TimedDebugLog(Log,
                ms => $"NavigateToItem - navigated to item {listViewSheetItem.Item.DisplayName} in {ms} ms"))
            {
                // With save true, navigation is cancelled while the current item has value errors,
                // and the user stays on that item.
                if (save && CurrentItemHasValueErrors())
                    return;

                if (save)
                {
                    view.UpdatePropertyValues();
                }

                // Resets the property pager to its first page before the item changes.
                view.JumpToFirstPropertyView();

                SheetItemLoader.PersistPropertyValues();
                // The list is redrawn before the selection moves, so the row of the item just left
                // shows its persisted values.
                RefreshActiveObservationItemsView();
                SheetItemLoader.SelectedListViewSheetItem = listViewSheetItem;
                ShowCorrectPropertiesForSelectedItem(view);
                SheetItemLoader.LoadItemPropertyValuesForCurrentItem(view.UserId);
                SheetItemLoader.LoadPhotosForCurrentItem();
                view.SelectedListViewSheetItemChanged(listViewSheetItem);
                RefreshPropertiesList();
                view.UpdateItemInfoFooter();
            }
        }

        protected override void ShowCorrectPropertiesForSelectedItem()
        {
            ShowCorrectPropertiesForSelectedItem(ActiveObservationView);
        }

        private void ShowCorrectPropertiesForSelectedItem(IObservationView view)
        {
            // No selection or a parent item shows the item property layout; any other selected
            // item shows the subitem layout.
            if (SheetItemLoader.SelectedListViewSheetItem == null ||
                SheetItemLoader.SelectedListViewSheetItem.Item.IsParentItem)
            {
                view.ShowItemProperties();
            }
            else
            {
                view.ShowSubitemProperties();
            }
        }

        /// <summary>
        /// Virtual hook that passes straight through to the loader.
        /// </summary>
        protected virtual ItemPropertyValue CreateNewItemPropertyValue(string userId, string itemId,
            string propertyId, string propertyValueGroupId)
        {
            return SheetItemLoader.CreateNewItemPropertyValue(userId, itemId, propertyId, propertyValueGroupId);
        }

        public void PreJumpToBarcodeMatch(IObservationItemsView view)
        {
            // Must be called before a camera scan if the result should be shown on this items view
            // when no items view is active.
            _itemsViewForCameraScan = view;
        }

        protected override void JumpToBarcodeMatchImpl(JumpToBarcodeMatchResult matchResult)
        {
            // The active items view wins; the view stored before the scan is used only as a
            // fallback, and without either the result is dropped.
            IObservationItemsView view = ActiveObservationItemsView ?? _itemsViewForCameraScan;
            if (view == null)
            {
                return;
            }

            if (SheetItemLoader.IsDialogOpened)
            {
                // currently another dialog is opened, to avoid multiple dialogs (e.g. multiple match messages)
                // open, ignore scanned barcode
                return;
            }

            // Three outcomes: nothing matched, matches exist only outside the current filter, or
            // matches can be navigated to directly.
            var itemsFound = matchResult.Items.Any();
            if (!itemsFound)
            {
                view.ShowItemNotFoundDialog("Scan barcode",
                    "No " + Translator.Translate(TranslatorConstants.Items) + " found with barcode '" + matchResult.Barcode +
                    "'",
                    "OK");
                _itemsViewForCameraScan = null;
            }
            else if (matchResult.ItemsAreNotInFilter)
            {
                // On confirm, the matches are added to the filter and the refinement is rerun, and
                // navigation waits for OnRefineCompleted to call it back. On cancel, the stored
                // scan view is simply reset.
                view.ShowMessageDialog("Scan barcode",
                    $"Only {Translator.Translate(TranslatorConstants.Items)} ({matchResult.Items.Count}) found that are " +
                    $"currently not in your filter. Do you want to add {matchResult.Items.Count} {Translator.Translate(TranslatorConstants.Items)}" +
                    " to your filter?",
                    "Add to filter and continue",
                    "Cancel",
                    () =>
                    {
                        AddItemsToFilter(matchResult.Items);
                        OnRefineCompleted(ActiveObservationView,
                            () => NavigateToBarcodeResult(matchResult.Items, matchResult.Barcode));
                    },
                    () => { _itemsViewForCameraScan = null; });
            }
            else
            {
                NavigateToBarcodeResult(matchResult.Items, matchResult.Barcode);
            }
        }

        private void NavigateToBarcodeResult(List<ListViewSheetItem> items, string barcode)
        {
            // One match navigates straight to it; several matches open a selection dialog titled
            // with the barcode. Either way the stored scan view is reset.
            if (items.Count == 1)
            {
                NavigateToItem(ActiveObservationView, items[0]);
            }
            else
            {
                ActiveObservationView.ShowItemSelectionDialog(items, barcode);
            }

            _itemsViewForCameraScan = null;
        }


        /// <summary>
        /// Finds the property row by id, refreshes that one row in the loader and redraws only it;
        /// an unknown id does nothing.
        /// </summary>
        public void UpdateListViewPropertyItem(IObservationPropertiesView view, string propertyId)
        {
            var listViewPropertyItem =
                SheetItemLoader.ListViewPropertyItems.FirstOrDefault(p => p.Property.PropertyId == propertyId);
            if (listViewPropertyItem == null)
            {
                return;
            }

            SheetItemLoader.UpdateSingleListViewPropertyItem(listViewPropertyItem);
            view.RefreshProperty(listViewPropertyItem);
        }


        private void RefreshPropertiesList()
        {
            // The loader list is rebuilt even when no properties view is active, so a view that
            // resumes later receives current rows.
            SheetItemLoader.RefreshPropertiesList();
            ActiveObservationPropertiesView?.SetItems(SheetItemLoader.ListViewPropertyItems);
        }

        public void RefreshPropertyListItem(string propertyId)
        {
            if (ActiveObservationPropertiesView != null)
            {
                UpdateListViewPropertyItem(ActiveObservationPropertiesView, propertyId);
            }

            if (ActiveObservationView != null)
            {
                // Passes true to the footer update when no properties view is active.
                ActiveObservationView.UpdateItemInfoFooter(ActiveObservationPropertiesView == null);
            }
        }

        protected override void RefreshViewsAfterPhotosChangedImpl()
        {
            RefreshViewsForCurrentItem();
        }

        private void RefreshViewsForCurrentItem()
        {
            // Without an observation view only the details refresh is skipped; the property list
            // is still rebuilt.
            if (ActiveObservationView != null)
            {
                ActiveObservationView.RefreshDetailsView();
            }
            else
            {
                Log.Warn(m => m("RefreshViewsForCurrentItem - ActiveObservationView not set, data has not been refreshed"));
            }

            RefreshPropertiesList();
        }


        public void NavigateToProperty(ListViewPropertyItem listViewPropertyItem)
        {
            IObservationView observationItemsView = ActiveObservationView;
            if (observationItemsView != null)
            {
                // The index is looked up in the refined subitem or item property array, matching
                // the selected item's kind. It must index the same array the view pages through,
                // and a property that is not in it leads to no navigation.
                SheetPropertyView[] properties = SelectedListViewSheetItem.Item.IsSubitem
                    ? SheetItemLoader.RefinedSubitemProperties
                    : SheetItemLoader.RefinedItemProperties;
                SheetPropertyView property =
                    properties.FirstOrDefault(p => p.PropertyId == listViewPropertyItem.Property.PropertyId);
                if (property != null)
                {
                    var index = System.Array.IndexOf(properties, property);
                    observationItemsView.NavigateToPropertyIndex(index);
                }
            }
            else
            {
                Log.Warn(m =>
                    m("NavigateToProperty - active observation items view not set"));
            }
        }

        public void JumpToNextMatch(IObservationItemsView view, string searchTerm)
        {
            // Blank or whitespace-only search terms are ignored. A term with no match shows a
            // not-found dialog; a match is navigated to with save = true.
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                var matchingItem = FindNextListViewSheetItemsMatch(searchTerm);
                if (matchingItem == null)
                {
                    view.ShowItemNotFoundDialog("Search", "No item found matching '" + searchTerm + "'", "OK");
                }
                else
                {
                    NavigateToItem(ActiveObservationView, matchingItem);
                }
            }
        }


        protected override void ShowFullScreenImageImpl(string photoId, string photoPath, bool deleteAllowed)
        {
            ActiveObservationView.ShowFullScreenImage(photoId, photoPath, deleteAllowed);
        }

        /// <summary>
        /// This and the two Bluetooth handlers below use a null-conditional call, so events that
        /// arrive while no observation view is active are dropped.
        /// </summary>
        protected override void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction)
        {
            ActiveObservationView?.ShowBluetoothErrorMessage(message, actionText, buttonAction);
        }

        protected override void OnBluetoothDeviceDisconnectedImpl()
        {
            ActiveObservationView?.OnBluetoothDeviceDisconnected();
        }

        protected override void OnBluetoothDeviceConnectedImpl(ObservationBluetoothDevice device)
        {
            ActiveObservationView?.OnBluetoothDeviceConnected(device);
        }

        protected override void ShowCurrentItemValueErrorsMessageToUser(string title, string message)
        {
            ActiveObservationView.ShowMessageToUser(title, message);
        }

        public override void UpdateSheetDisplayNameAndDescriptionImpl()
        {
            // Title and subtitle come from the current sheet's display name and description.
            ActiveObservationView?.SetTitleAndSubtitle(GetSheetDisplayName(Sheet), GetSheetDescription(Sheet));
        }

        public override void OnEditSheetClickedImpl()
        {
            ActiveObservationView?.OpenEditSheetDialog();
        }

        public override void OnPropertyValueScanned(string scannedValue)
        {
            ActiveObservationView?.OnPropertyValueScanned(scannedValue);
        }

        public v_SheetItem GetSheetItem(string sheetId, string itemId)
        {
            // Each lookup opens its own context; the sheet item is returned from inside the using
            // block and the context is disposed afterwards.
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                return dbContext.GetSheetItemForSheetWithItem(sheetId, itemId);
            }
        }
    }
}
