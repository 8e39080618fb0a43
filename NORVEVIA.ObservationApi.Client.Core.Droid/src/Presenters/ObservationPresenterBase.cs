using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public abstract class ObservationPresenterBase : PresenterBase, IObservationPresenterBase, IBluetoothPresenter
    {
        /// <summary>
        /// Group 1 holds the three-digit number. An optional " (n)" or "(n)" suffix is allowed and
        /// ignored when numbering. Example: "012 (3)" gives group 1 = "012".
        /// </summary>
        protected const string SubitemNumberRegexPattern = "^(\\d{3})((\\ )?\\(\\d+\\))?$";
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private string _prevCurrentItemId;

        public ObservationPresenterBase(string contextId)
        : base(contextId)
        {
        }

        /// <summary>
        /// Value errors where found for the current item, so the user should not be able to navigate.
        /// As a consequence, we also perform only a partial refresh of property value controls currently.
        /// </summary>
        /// <param name="title">title</param>
        /// <param name="message">message</param>
        protected abstract void ShowCurrentItemValueErrorsMessageToUser(string title, string message);

        /// <summary>
        /// Hides the keyboard.
        /// </summary>
        /// <returns><c>true</c>, if keyboard was hided, <c>false</c> otherwise.</returns>
        protected abstract bool HideKeyboardImpl();

        public abstract void OnEditSheetClickedImpl();

        /// <summary>
        /// Updates the refine button text, used for displaying the number of unprogressed manual items.
        /// </summary>
        protected abstract void UpdateRefineButtonText();

        /// <summary>
        /// Notifies the user has added or saved an item.
        /// </summary>
        /// <param name="result">Action result</param>
        protected abstract void AfterItemUpdatedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult result);

        /// <summary>
        /// Notifies the user has edited an item.
        /// </summary>
        /// <param name="result">Action result</param>
        protected abstract void AfterItemAddedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult result);

        /// <summary>
        /// Notifies the user has deleted an item.
        /// </summary>
        /// <param name="deleteResult">Action result</param>
        protected abstract void AfterItemDeletedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult deleteResult);

        /// <summary>
        /// Shows the correct properties for the currently selected list view sheet item. If the currently selected
        /// list view sheet item is a parent list view sheet item, we show the item properties, else we show the
        /// subitem properties.
        /// Call this method after onlistviewitemtapped or after after/before showing the refinedialog,
        /// after a reset of refined properties.
        /// </summary>
        protected abstract void ShowCorrectPropertiesForSelectedItem();

        /// <summary>
        ///  Refreshes views after photos changed.
        /// </summary>
        protected abstract void RefreshViewsAfterPhotosChangedImpl();

        /// <summary>
        /// Update the sheets display name and description for the items properties
        /// </summary>
        public abstract void UpdateSheetDisplayNameAndDescriptionImpl();

        /// <summary>
        /// Show the fullscreen image
        /// </summary>
        /// <param name="photoId">Photo id</param>
        /// <param name="photoPath">Photo path</param>
        /// <param name="deleteAllowed">Value indicating if the user is allowed to delete the photo</param>
        protected abstract void ShowFullScreenImageImpl(string photoId, string photoPath, bool deleteAllowed);

        protected abstract void JumpToBarcodeMatchImpl(JumpToBarcodeMatchResult matchResult);

        /// <summary>
        /// Handle the dialog action.
        /// </summary>
        /// <param name="dialog">Dialog</param>
        /// <param name="item">Selected <see cref="ListViewSheetItem"/>.</param>
        protected abstract void HandleSelectedItemFromDialogImpl(IItemSelectionDialog dialog, ListViewSheetItem item);

        #region Menu item labels

        protected string MenuItemShowItemInfoTitle => "Show " + Translator.Translate(TranslatorConstants.Item) + " info";

        protected string MenuItemSheetDetailsTitle => Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Capitalized) + " details";

        protected string MenuItemAddItemTitle => "Add " + Translator.Translate(TranslatorConstants.Item);

        protected string MenuItemEditItemTitle => "Edit " + Translator.Translate(TranslatorConstants.Item);

        protected string MenuItemDeleteItemTitle => "Delete " + Translator.Translate(TranslatorConstants.Item);

        protected string MenuItemAddSubitemTitle => "Add " + Translator.Translate(TranslatorConstants.Subitem);

        protected string MenuItemEditSubitemTitle => "Edit " + Translator.Translate(TranslatorConstants.Subitem);

        protected string MenuItemDeleteSubitemTitle => "Delete " + Translator.Translate(TranslatorConstants.Subitem);

        #endregion

        #region IObservationPresenter properties

        /// <summary>
        /// Gets or sets the sheet item loader.
        /// </summary>
        /// <value>The sheet item loader.</value>
        protected ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader ;

        public Sheet Sheet => SheetItemLoader.Sheet;

        public Trial Trial => SheetItemLoader.Trial;

        public TrialUser TrialUser => SheetItemLoader.TrialUser;

        /// <summary>
        /// Gets the currently selected observation sheet item.
        /// </summary>
        /// <value>An observation sheet item.</value>
        public ListViewSheetItem SelectedListViewSheetItem => SheetItemLoader.SelectedListViewSheetItem;

        /// <summary>
        /// Gets the currently selected item id.
        /// </summary>
        /// <value>An item id.</value>
        public string CurrentItemId => SheetItemLoader.SelectedItemId;

        /// <summary>
        /// Gets a value indicating how many codetable properties are necessary before we show the search button
        /// </summary>
        /// <value>A value indicating how many codetable properties are necessary before we show the search button.</value>
        public int PropertyCountShowSearch => ObservationApiContext.Settings.ShowCodetableFilter;

        public CodeTableValue[] GetCodeTableValues(string codeTableId)
        {
            return SheetItemLoader.GetCodeTableValues(codeTableId);
        }

        /// <summary>
        /// Gets the refined properties.
        /// </summary>
        /// <value>The refined properties.</value>
        public SheetPropertyView[] RefinedProperties => SheetItemLoader.RefinedProperties;

        /// <summary>
        /// Gets the refined item properties.
        /// </summary>
        /// <value>The refined item properties.</value>
        public SheetPropertyView[] RefinedItemProperties => SheetItemLoader.RefinedItemProperties;

        /// <summary>
        /// Gets the refined subitem properties.
        /// </summary>
        /// <value>The refined subitem properties.</value>
        public SheetPropertyView[] RefinedSubitemProperties => SheetItemLoader.RefinedSubitemProperties;

        /// <summary>
        /// Gets the refined list view sheet items.
        /// </summary>
        /// <value>The refined list view sheet items.</value>
        public List<ListViewSheetItem> RefinedListViewSheetItems => SheetItemLoader.RefinedListViewSheetItems;

        /// <summary>
        /// Gets the minimum width of property views.
        /// In case of a small resolution screen it is advisable to show only one property.
        /// We therefore need to know the minimum width of a property ControlViewModel.
        /// </summary>
        /// <value>The minimum width of a property ControlViewModel.</value>
        public int MinimumPropertyViewWidth => ObservationApiContext.Settings.MinPropertyViewWidth;

        #endregion

        protected bool IsFeatureSupported(string feature)
        {
            using (DbContext ctx = ObservationApiContext.DbContextFactory.Create())
            {
                return ctx.IsFeatureSupported(feature);
            }
        }

        /// <summary>
        /// Runs off the UI thread and returns the refined list once loading is done. Exceptions are
        /// logged and rethrown so the caller's background handler still sees the failure.
        /// </summary>
        protected List<ListViewSheetItem> InitializeItemsForSheetBackgroundTask(string sheetId)
        {
            // Pauses one second before loading starts. This blocks only the background thread
            // running this task.
            Thread.Sleep(TimeSpan.FromSeconds(1));
            try
            {
                Log.Info(m => m("[InitializeItemsForSheet] start loading items [thread: {0}]", Thread.CurrentThread.ManagedThreadId));
                SheetItemLoader.InitializeItemsForSheet(sheetId);
                Log.Info(m => m("[InitializeItemsForSheet] finished loading items [thread: {0}]", Thread.CurrentThread.ManagedThreadId));
                return SheetItemLoader.RefinedListViewSheetItems;
            } catch (Exception e) {
                Log.Error(m => m("[InitializeItemsForSheet] unable to load items [thread: {0}]", Thread.CurrentThread.ManagedThreadId), e);
                throw;
            }
        }

        /// <summary>
        /// Returns true and shows a message listing every property whose value container has
        /// errors. The caller should then block navigation away from the current item. Having no
        /// selection, or no stored values for the item, counts as having no errors.
        /// </summary>
        protected bool CurrentItemHasValueErrors()
        {
            if (SelectedListViewSheetItem == null)
            {
                return false;
            }

            string itemId = SelectedListViewSheetItem.Item.ItemId;
            IDictionary<string, MutableValueContainer> propertyValues;
            if (SheetItemLoader.TryGetItemPropertyValues(itemId, out propertyValues))
            {
                if (propertyValues.Values.Any(x => x.HasErrors))
                {
                    Log.Debug(d => d("User tried to leave while there are still validation errors"));
                    IEnumerable<MutableValueContainer> errorVCs = propertyValues.Values.Where(x => x.HasErrors);
                    string message = "Properties with value errors: \n";
                    foreach (MutableValueContainer vc in errorVCs) {
                        SheetPropertyView property = GetProperty(vc.PropertyId);
                        string propertyName = GetPropertyName(property);
                        message += "\t ● " + propertyName + " \n";
                    }
                    // Strips only trailing newlines, so the final " \n" leaves a trailing space
                    // behind.
                    message = message.TrimEnd('\n');
                    ShowCurrentItemValueErrorsMessageToUser("Error in property value(s)", message);
                    return true;
                }
            }
            Log.Debug(d => d("There are no validation errors"));
            return false;
        }

        public List<Photo> GetPhotosForProperty(string propertyId)
        {
            return SheetItemLoader.GetPhotosForItemAndProperty(SheetItemLoader.SelectedItemId, propertyId);
        }

        public bool TryGetPropertyValue(string itemId, string propertyId, out MutableValueContainer mutableValueContainer)
        {
            return SheetItemLoader.TryGetPropertyValue(itemId, propertyId, out mutableValueContainer);
        }

        public SheetPropertyView GetProperty(string propertyId)
        {
            return SheetItemLoader.GetProperty(propertyId);
        }

        /// <summary>
        /// Throws instead of guessing when the selection or its item is missing.
        /// </summary>
        public bool IsCurrentItemParentItem()
        {
            if (SelectedListViewSheetItem == null)
            {
                throw new ApplicationException("IsCurrentItemParentItem - SelectedListViewSheetItem is null");
            }

            if (SelectedListViewSheetItem.Item == null)
            {
                throw new ApplicationException("IsCurrentItemParentItem - SelectedListViewSheetItem.Item is null");
            }

            return SelectedListViewSheetItem.Item.IsParentItem;
        }

        /// <summary>
        /// Returns an empty string when every refinable property is shown, so a count like "10 /
        /// 10" never appears. The item property count is used when nothing is selected or a parent
        /// item is selected; otherwise the subitem count is used.
        /// </summary>
        public string PropertiesRefinementText
        {
            get
            {
                var result = string.Empty;
                var itemsCount = RefinedProperties.Length;
                var refinableItemsCount = (SelectedListViewSheetItem == null || SelectedListViewSheetItem.Item.IsParentItem) ? SheetItemLoader.RefinableItemProperties.Length : SheetItemLoader.RefinableSubitemProperties.Length;
                if (itemsCount < refinableItemsCount) // don't show 10/10 properties
                {
                    result = $"{itemsCount} / {refinableItemsCount} properties";
                }
                return result;
            }
        }

        /// <summary>
        /// Open the refine dialog view.
        /// </summary>
        /// <param name="view">Refine dialog view.</param>
        public void OpenRefineDialog(IRefinableView view)
        {
            PrepareOpenRefineDialog();
            view.OpenRefineDialog();
        }

        public void PrepareOpenRefineDialog()
        {
            SheetItemLoader.PrepareOpenRefineDialog();
        }

        /// <summary>
        /// Event triggered when clicked on the Show Context Information item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IObservationPresenterView interface.</param>
        public void OnContextInformationClicked(IObservationOverviewView view)
        {
            view.OpenContextInformationForCurrentItem(view);
        }

        /// <summary>
        /// Event triggered when clicked on the Show Item Info item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IObservationPresenterView interface.</param>
        public void OnShowItemInfoClicked(IObservationOverviewView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            if (SelectedListViewSheetItem == null)
            {
                throw new ApplicationException("selected list view sheet item not set");
            }
            view.OpenItemInfoDialog(ContextId, SelectedListViewSheetItem.Item.ItemId);
        }

        /// <summary>
        /// Returns null when the app setting is missing or not an integer. A parsed value such as 0
        /// is returned as it is.
        /// </summary>
        public int? GetItemDisplayNameMaxLength()
        {
            ServiceInformation serviceInformation;
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                serviceInformation = dbContext.GetServiceInformation();
            }
            var maxLength = 0;
            if (int.TryParse(serviceInformation.GetAppSettingValue("item.displayname.maxlength"), out maxLength))
            {
                return maxLength;
            }
            return null;
        }

        /// <summary>
        /// Returns a display name for the current item, used in Navigation View.
        /// </summary>
        /// <returns>Item displayname and barcode info.</returns>
        public string ItemNavigationDisplayNameForCurrentItem()
        {
            // Assumes an item is selected; with no selection this throws NullReferenceException.
            Item item = SelectedListViewSheetItem.Item;
            string displayName = item.DisplayName;

            return String.IsNullOrEmpty(item.Barcode) ? displayName : $"{displayName} ({item.Barcode})";
        }

        public bool HideKeyboard()
        {
            return HideKeyboardImpl();
        }

        /// <summary>
        /// Event triggered when clicked on the Add Item item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IHasItemContextMenu interface.</param>
        public void OnAddItemClicked(IHasItemContextMenuView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            if (SelectedListViewSheetItem == null)
            {
                throw new ApplicationException("selected list view sheet item not set");
            }

            Trial trial = SheetItemLoader.Trial;

            view.OpenAddItemDialog(trial, null);
        }

        /// <summary>
        /// Event triggered when clicked on the Edit Item item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IHasItemContextMenu interface.</param>
        public void OnEditItemClicked(IHasItemContextMenuView view)
        {
            // No null checks here, unlike the add handlers; an item must already be selected.
            Trial trial = SheetItemLoader.Trial;
            Item item = SheetItemLoader.SelectedListViewSheetItem.Item;
            
            view.OpenAddItemDialog(trial, item);
        }

        /// <summary>
        /// Event triggered when clicked on the Delete Item item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IHasItemContextMenu interface.</param>
        public void OnDeleteItemClicked(IHasItemContextMenuView view)
        {

            string itemDisplayName = SelectedListViewSheetItem.Item.DisplayName;
            string message = "Are you sure you want to delete '" + itemDisplayName + "' and all of its associated " + Translator.Translate(TranslatorConstants.PropertyValues) + " and " + Translator.Translate(TranslatorConstants.Photos) + "?";
            view.ShowConfirmDeleteItemDialog("Delete " + Translator.Translate(TranslatorConstants.Item), message, "Yes", "No");
        }

        /// <summary>
        /// Event triggered when clicked on the Add Subitem item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IHasSubitemContextMenu interface.</param>
        public void OnAddSubitemClicked(IHasSubitemContextMenuView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (SelectedListViewSheetItem == null)
            {
                throw new ApplicationException("selected list view sheet item not set");
            }
            ListViewSheetItem parent = SheetItemLoader.GetParentOfSelectedItem();

            if(parent == null)
            {
                throw new ApplicationException("parent not found");
            }

            // The names are rebuilt through GetSubitemDisplayName for the parent, so numbering
            // follows the displayed names and not the raw stored ones.
            IEnumerable<string> names = SheetItemLoader.GetSubitemDisplayNames(parent).Select(x => SheetItemLoader.GetSubitemDisplayName(parent.Item, x.Item));
            string nextDisplayName = GetNextDisplayName(names.ToArray());

            // A null item tells the dialog to open without a suggested name. This happens once 999
            // has been reached.
            var item = !String.IsNullOrEmpty(nextDisplayName) ? new Item {DisplayName = nextDisplayName} : null;

            view.OpenAddSubitemDialog(parent.Item, item);
        }

        /// <summary>
        /// Suggests the next free three-digit subitem name from the existing names. With "001",
        /// "003 (1)" and "abc" the valid numbers are 1 and 3, so the result is "004". An empty list
        /// gives "001", and a highest number of 999 gives an empty string, which the caller turns
        /// into a null item.
        /// </summary>
        protected virtual string GetNextDisplayName(string[] names)
        {
            if (!names.Any())
            {
                return $"{1:D3}";
            }

            // We're only accepting displaynames of the format "^(\d{3})((\ )?\(\d+\))?$"
            var result = names.Select(x =>
            {
                var match = new Regex(SubitemNumberRegexPattern).Match(x);
                int result;
                if (match.Success && match.Groups.Count > 0 && int.TryParse(match.Groups[1].Value, out result))
                {
                    return new {IsValid = true, Value = result};
                }

                return new {IsValid = false, Value = -1};

            }).Where(x => x.IsValid).OrderBy(x => x.Value);

            // Reached when names exist but none matches the pattern, because invalid entries were
            // already filtered out above; numbering then restarts at "001".
            if (result.All(x => !x.IsValid))
            {
                return $"{1:D3}";
            }

            // The sequence is ordered ascending, so the last entry is the highest number. Gaps are
            // never reused: with 1 and 5 present the result is "006".
            var last = result.LastOrDefault();

            if (last != null && last.Value < 999)
            {
                return $"{(last.Value + 1):D3}";
            }

            // return empty string if we're already at 999
            return string.Empty;
        }

        /// <summary>
        /// Event triggered when sheet edit button is clicked on the sheet view
        /// </summary>
        public void OnEditSheetClicked()
        {
            OnEditSheetClickedImpl();
        }

        /// <summary>
        /// Event triggered when clicked on the Edit Subitem item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IHasSubitemContextMenu interface.</param>
        public void OnEditSubitemClicked(IHasSubitemContextMenuView view)
        {
            // Assumes the selected item has a parent. A null parent throws NullReferenceException.
            ListViewSheetItem parent = SheetItemLoader.GetParentOfSelectedItem();
            Item item = SheetItemLoader.SelectedListViewSheetItem.Item;

            view.OpenAddSubitemDialog(parent.Item, item);
        }

        /// <summary>
        /// Event triggered when clicked on the Delete Subitem item within the Context Menu
        /// </summary>
        /// <param name="view">An object implementing the IHasSubitemContextMenu interface.</param>
        public virtual void OnDeleteSubitemClicked(IHasSubitemContextMenuView view)
        {
            string itemDisplayName = SelectedListViewSheetItem.Item.DisplayName;
            string message = "Are you sure you want to delete '" + itemDisplayName + "' and all of its associated " + Translator.Translate(TranslatorConstants.PropertyValues) + " and " + Translator.Translate(TranslatorConstants.Photos) + "?";
            view.ShowConfirmDeleteSubitemDialog("Delete " + Translator.Translate(TranslatorConstants.Subitem), message, "Yes", "No");
        }

        /// <summary>
        /// An index of -1 means the item is no longer in the refined list, so the whole list is
        /// refreshed and the refine button count updated. Otherwise only that row is removed, and
        /// AfterItemDeletedImpl runs once the view has finished removing it.
        /// </summary>
        public void DeleteItem(IDynamicListViewSheetItemView view)
        {
            ObservationSheetItemsLoader.ListViewSheetItemActionResult deleteResult = SheetItemLoader.DeleteItem(SheetItemLoader.SelectedListViewSheetItem);
            if (deleteResult.Index == -1)
            {
                view.NotifyItemRefinementChanged();
                UpdateRefineButtonText();
            }
            else
            {
                view.NotifyItemRemoved(SheetItemLoader.RefinedListViewSheetItems,
                                        deleteResult.Index,
                                        delegate { AfterItemDeletedImpl(deleteResult); });
            }
        }

        /// <summary>
        /// Same index rule as DeleteItem: -1 triggers a full refinement refresh, and any other
        /// index removes that single row before AfterItemDeletedImpl runs.
        /// </summary>
        public void DeleteSubitem(IDynamicListViewSheetItemView view)
        {
            ObservationSheetItemsLoader.ListViewSheetItemActionResult deleteResult = SheetItemLoader.DeleteSubitem(SheetItemLoader.SelectedListViewSheetItem);
            if (deleteResult.Index == -1)
            {
                view.NotifyItemRefinementChanged();
                UpdateRefineButtonText();
            }
            else
            {
                view.NotifyItemRemoved(SheetItemLoader.RefinedListViewSheetItems,
                                        deleteResult.Index,
                                        delegate { AfterItemDeletedImpl(deleteResult); });
            }
        }

        /// <summary>
        ///  On refine completed.
        /// </summary>
        /// <param name="view">Refine dialog view.</param>
        /// <param name="afterRefineAction">Action to perform after refine actions has completed.</param>
        public void OnRefineCompleted(IRefinableView view, Action afterRefineAction = null)
        {
            if (view == null)
            {
                throw new ApplicationException("OnRefineDialogClosed - view cannot be null");
            }

            // The dialog returned here must be disposed on every path, including the early return
            // below.
            ISortingItemsDialog loadingDialog = view.ShowSortingItemsDialog();

            var refreshProperties = false;
            string warning;

            // this is a quick refresh, update with the new refined sheet items
            SheetItemLoader.UpdateRefinedSheetItems(out warning, true);

            // if the currently selected item is no longer available or otherwise filtered out
            // select the first item of the RefinedListViewSheetItems
            if (RefinedListViewSheetItems.All(lvsi => lvsi.Item.ItemId != CurrentItemId))
            {
                SheetItemLoader.SelectedListViewSheetItem = RefinedListViewSheetItems.FirstOrDefault();
            }
            ShowCorrectPropertiesForSelectedItem();

            // An invalid property refinement stops the flow here. The loading dialog is closed,
            // and the last saved settings are restored once the user confirms, before the dialog
            // reopens. OnRefineItemsFinished is skipped, so the invalid settings are never saved.
            if (SheetItemLoader.RefinedPropertiesHaveChanged())
            {
                if (!PropertyRefinementIsValid())
                {
                    Log.Info(m => m("OnRefineDialogClosed - all properties are hidden. Prompting user to select at least one."));
                    loadingDialog.Dispose();
                    view.ShowMessageToUser("Refine", "Please enable at least one property!\nYour last correct refinement options will be restored.", delegate {
                        // Use saved refinement info to restore the last valid refinement options
                        SheetItemLoader.RestoreSheetRefinementSettings();

                        // Open the dialog again
                        OpenRefineDialog(view);
                    });
                    return;
                }

                refreshProperties = true;
            }

            if (refreshProperties)
            {
                // tell the overview view to recreate the item properties
                view.OnSelectedPropertiesHaveChanged();
            }

            // The first loading dialog is closed and a new one opened, so a dialog stays visible
            // for the whole background phase. The new one is closed in the completion callback
            // whatever the result.
            loadingDialog.Dispose();

            loadingDialog = view.ShowSortingItemsDialog();

            // do the rest of the view refinement update - this might take a while and causes a crash if executed on the main ui thread
            view.RunInBackground(null, 
                () => { OnRefineItemsFinished(view, refreshProperties, afterRefineAction, warning); return true; }, result => {
                      loadingDialog.Dispose();
            });
        }

        public void CreatePhoto(PhotoIdentifier photoIdentifier)
        {
            if (Sheet == null)
            {
                throw new ApplicationException("ObservationPresenter does not have a valid sheet (ObservationPresenter.Sheet)");
            }

            // The photo is created before the selected item is flagged as changed. With no item
            // selected the photo is still created but nothing is flagged.
            SheetItemLoader.CreatePhoto(photoIdentifier);

            // Mark sheetItem (container of photo) as having locally added info
            if (SheetItemLoader.SelectedItemId != null)
            {
                using (DbContext ctx = ObservationApiContext.DbContextFactory.Create())
                {
                    SheetItemLoader.UpdateSheetItemHasLocalChangesFlag(ctx, SheetItemLoader.Sheet.SheetId, SheetItemLoader.SelectedItemId);
                }
            }
        }

        /// <summary>
        /// The sheet id comes from the view when one is given, and otherwise from the loaded sheet.
        /// A null view also suppresses the error dialog and the view reload.
        /// </summary>
        public void DeletePhoto(IPropertyPhotoView view, IPictureUtility pictureUtility, string photoId)
        {
            using (DbContext dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                string sheetId;
                if (view != null)
                {
                    sheetId = view.SheetId;
                }
                else
                {
                    sheetId = SheetItemLoader.Sheet.SheetId;
                }

                // An unknown photo id ends the method before anything is deleted, so the cached
                // photos are not reloaded and the views are not refreshed.
                Photo photo = dbContext.Find<Photo>(p => p.PhotoId == photoId);
                if (photo == null)
                {
                    if(view != null)
                    {
                        view.ShowErrorDialog("Delete photo", "Unable to delete photo", "OK");
                    }
                    return;
                }
                // Files are removed before the database row, inside the same context that then
                // marks the selected item as locally changed.
                pictureUtility.DeletePhotoFiles(photo);
                dbContext.DeletePhoto(photoId);

                // Mark sheetItem (container of photo) as having locally changed info
                if (SheetItemLoader.SelectedItemId != null)
                {
                    SheetItemLoader.UpdateSheetItemHasLocalChangesFlag(dbContext, sheetId, SheetItemLoader.SelectedItemId);
                }
            }

            // Runs after the database context has been disposed, so the reload sees the deletion.
            SheetItemLoader.LoadPhotosForCurrentItem(true);
            if (view != null)
            {
                view.ReloadPhotos();
            }
            RefreshViewsAfterPhotosChangedImpl();
        }

        public void OnAfterPictureTaken()
        {
            SheetItemLoader.LoadPhotosForCurrentItem(true);
            RefreshViewsAfterPhotosChangedImpl();
        }

        /// <summary>
        /// The item, subitem and overview property sets must each keep at least one visible
        /// property. Emptying any of them makes the refinement invalid.
        /// </summary>
        private bool PropertyRefinementIsValid()
        {
            // Verify at least one visible item- and subitem property to switch between item and subitem which are nested in different ListViews
            if (!SheetItemLoader.RefinedItemProperties.Any() || !SheetItemLoader.RefinedSubitemProperties.Any() || !SheetItemLoader.RefinedOverviewProperties.Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the refinement settings only after a successful refine, which gives
        /// RestoreSheetRefinementSettings a last valid state to return to. A null view skips both
        /// the saving and the view updates.
        /// </summary>
        private void OnRefineItemsFinished(IRefinableView view, bool propertiesHaveBeenRefreshed, Action afterRefineAction, string warning)
        {
            if(view == null)
            {
                return;
            }

            SheetItemLoader.SaveSheetRefinementSettings();

            // FindSelectedItemIndex may also reset the selection to the first item, so it must run
            // before the view is told the position.
            int pos = FindSelectedItemIndex();

            // ListViews items where oordered in the background, but the ListViews dataset needs to be updated on UI thread
            view.OnRefineItemsFinished(SheetItemLoader.RefinedListViewSheetItems, pos, propertiesHaveBeenRefreshed, afterRefineAction);
            view.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            view.SetPropertyRefinementButtonActive(SheetItemLoader.IsPropertyRefinementActive);
            view.SetFilterButtonActive(SheetItemLoader.IsFilterActive);

            if (!String.IsNullOrEmpty(warning))
            {
                view.ShowMessageToUser("Refine", warning, () => {});
            }
        }

        /// <summary>
        /// Returns the selected item's index in the refined list, or 0 when nothing is selected or
        /// the item has been filtered out. In the filtered-out case the selection moves to the
        /// first refined item (null if the list is empty), which then matches the returned 0.
        /// </summary>
        protected int FindSelectedItemIndex()
        {
            int pos = 0;

            if (SelectedListViewSheetItem != null)
            {
                // Find currently selected item index in RefinedListViewSheetItems
                int itemIndex = RefinedListViewSheetItems.ToList().FindIndex(i => i.Item.ItemId == CurrentItemId);
                if (itemIndex != -1)
                {
                    pos = itemIndex;
                }
                else
                {
                    // Select item at first position, because selected item is filtered out
                    SheetItemLoader.SelectedListViewSheetItem = RefinedListViewSheetItems.FirstOrDefault();
                }
            }

            return pos;
        }

        public virtual string GetDisplayName(ListViewSheetItem listViewSheetItem)
        {
            if (listViewSheetItem == null)
            {
                return string.Empty;
            }

            // A trailing " *" marks items that have local changes or were newly created, e.g.
            // "Plot 4 *".
            var isModified = listViewSheetItem.SheetItem.HasLocalChanges || listViewSheetItem.Item.IsNew;
            return listViewSheetItem.Item.DisplayName + (isModified ? " *" : string.Empty);
        }

        public string GetDescription(ListViewSheetItem listViewSheetItem)
        {
            if (listViewSheetItem == null)
            {
                return string.Empty;
            }

            return listViewSheetItem.Item.Description;
        }

        /// <summary>
        /// Ons the event handler for when a photo is taken. 
        /// Current implementation reloads the photos for the current item and in the photo view.
        /// </summary>
        public void OnAfterPictureTakenFromDialog(IPropertyPhotoView view)
        {
            SheetItemLoader.LoadPhotosForCurrentItem(true);
            view.ReloadPhotos();
        }

        public virtual string GetPropertyName(SheetPropertyView property)
        {
            return property.Name;
        }

        // Menu item states and labels

        public bool IsShowItemInfoEnabled => SelectedListViewSheetItem != null;

        /// <summary>
        /// Each read opens a database context to check the feature flag.
        /// </summary>
        public bool IsAddItemsSupported => IsFeatureSupported("items.add") && TrialUser.AllowAddItems;

        /// <summary>
        /// Adding items is disabled in Subitems refinement mode, and adding subitems is disabled in
        /// All mode.
        /// </summary>
        public bool IsAddItemEnabled => SelectedListViewSheetItem != null && IsAddItemsSupported && SheetItemLoader.ItemRefinement != ItemRefinement.Subitems;

        public bool HasContextInformation => (SelectedListViewSheetItem != null) && SelectedListViewSheetItem.SheetItem.ContextInformationId != null;

        /// <summary>
        /// Only newly created items can be edited or deleted, and parent items only while they have
        /// no subitems.
        /// </summary>
        public bool IsEditItemEnabled => SelectedListViewSheetItem != null && SelectedListViewSheetItem.Item.IsNew && SelectedListViewSheetItem.Item.IsParentItem;

        public bool IsDeleteItemEnabled => SelectedListViewSheetItem != null && SelectedListViewSheetItem.Item.IsNew && SelectedListViewSheetItem.Item.IsParentItem && !SelectedListViewSheetItem.Item.HasSubitems;

        public bool IsAddSubitemsSupported => IsFeatureSupported("subitems.add") && TrialUser.AllowAddSubitems;

        public bool IsAddSubitemEnabled => SelectedListViewSheetItem != null && IsAddSubitemsSupported && SheetItemLoader.ItemRefinement != ItemRefinement.All;

        public bool IsEditSubitemEnabled => SelectedListViewSheetItem != null && SelectedListViewSheetItem.Item.IsNew && SelectedListViewSheetItem.Item.IsSubitem;

        public bool IsDeleteSubitemEnabled => SelectedListViewSheetItem != null && SelectedListViewSheetItem.Item.IsNew && SelectedListViewSheetItem.Item.IsSubitem;

        public string ReadOnlyNoPhotosText => "<Readonly " + Translator.Translate(TranslatorConstants.Property) + " has no " + Translator.Translate(TranslatorConstants.Photos) + ">";

        public virtual string GetShowItemInfoMenuTitle()
        {
            return MenuItemShowItemInfoTitle;
        }

        public string GetSheetDetailsMenuTitle()
        {
            return MenuItemSheetDetailsTitle;
        }

        public virtual string GetAddItemMenuTitle()
        {
            return MenuItemAddItemTitle;
        }

        public virtual string GetEditItemMenuTitle()
        {
            return MenuItemEditItemTitle;
        }

        public virtual string GetDeleteItemMenuTitle()
        {
            return MenuItemDeleteItemTitle;
        }

        public virtual string GetAddSubitemMenuTitle()
        {
            return MenuItemAddSubitemTitle;
        }

        public virtual string GetEditSubitemMenuTitle()
        {
            return MenuItemEditSubitemTitle;
        }

        public virtual string GetDeleteSubitemMenuTitle()
        {
            return MenuItemDeleteSubitemTitle;
        }

        public string GetItemDisplayName(Item item)
        {
            return item?.DisplayName ?? string.Empty;
        }

        public string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer)
        {
            return SheetItemLoader.GetPropertyValueDisplayName(valueContainer, property);
        }

        /// <summary>
        /// Creates a SheetDisplayHelper based on the current context values and options.
        /// </summary>
        /// <returns>Sheet display helper</returns>
        protected SheetDisplayHelper CreateSheetDisplayHelper()
        {
            return ObservationApiContext.CreateSheetDisplayHelper();
        }

        /// <summary>
        /// Gets the sheet display name to show for the current sheet.
        /// </summary>
        /// <param name="sheet">Sheet.</param>
        protected virtual string GetSheetDisplayName(Sheet sheet)
        {
            SheetDisplayHelper sheetDisplayHelper = CreateSheetDisplayHelper();
            ISheetDisplayContainer sheetDisplayContainer = CreateSheetDisplayContainer(sheet);
            return sheetDisplayHelper.GetSheetDisplayName(sheetDisplayContainer);
        }

        /// <summary>
        /// Gets the sheet display description to show for the current sheet.
        /// </summary>
        /// <param name="sheet">Sheet.</param>
        protected virtual string GetSheetDescription(Sheet sheet)
        {
            SheetDisplayHelper sheetDisplayHelper = CreateSheetDisplayHelper();
            ISheetDisplayContainer sheetDisplayContainer = CreateSheetDisplayContainer(sheet);
            return sheetDisplayHelper.GetSheetDescription(sheetDisplayContainer);
        }

        /// <summary>
        /// Creates a sheet display container for the supplied sheet based on the properties of the sheet and database models referenced by it.
        /// </summary>
        /// <param name="sheet">Sheet to create container for.</param>
        /// <returns>Sheet display container</returns>
        protected virtual ISheetDisplayContainer CreateSheetDisplayContainer(Sheet sheet)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            Trial trial;
            TrialUser trialUser;
            Location location;
            PropertyValueGroup propertyValueGroup;

            using (DbContext ctx = ObservationApiContext.DbContextFactory.Create())
            {
                // Get all relevant db objects for the sheet
                trial = GetTrial(ctx, sheet.TrialId);
                trialUser = GetTrialUser(ctx, sheet.TrialId, sheet.UserId);
                location = GetLocation(ctx, sheet.LocationId);
                propertyValueGroup = GetPropertyValueGroup(ctx, sheet.PropertyValueGroupId);
            }

            var trialViewModel = new TrialViewModel(trial, trialUser);

            return new SheetDisplayContainer(sheet, trialViewModel, location, propertyValueGroup);
        }

        /// <summary>
        /// Updates the sheets display name and description as relevant to the observations view
        /// </summary>
        /// <param name="forceReload">If true the sheet object is reloaded from the database before acquiring the values.</param>
        public void UpdateSheetDisplayNameAndDescription(bool forceReload)
        {
            // Reloads the sheet from the database first when forceReload is set, so the display
            // name and description reflect stored changes.
            if (forceReload)
            {
                SheetItemLoader.ReloadSheet();
            }

            UpdateSheetDisplayNameAndDescriptionImpl();
        }

        private Trial GetTrial(DbContext ctx, string trialId)
        {
            return ctx.Find<Trial>(t => t.TrialId == trialId);
        }

        private TrialUser GetTrialUser(DbContext ctx, string trialId, string userId)
        {
            return ctx.Find<TrialUser>(t => t.TrialId == trialId && t.UserId == userId);
        }

        private Location GetLocation(DbContext ctx, string locationId)
        {
            return ctx.Find<Location>(l => l.LocationId == locationId);
        }

        private PropertyValueGroup GetPropertyValueGroup(DbContext ctx, string propertyValueGroupId)
        {
            return ctx.Find<PropertyValueGroup>(pvg => pvg.PropertyValueGroupId == propertyValueGroupId);
        }

        /// <summary>
        /// Matches against display name, barcode and description. Null barcode and description
        /// become empty strings, and the search starts from the current selection.
        /// </summary>
        protected ListViewSheetItem FindNextListViewSheetItemsMatch(string searchTerm)
        {
            Log.Debug(m => m("Looking for items containing: {0}", searchTerm));
            var utility = new SearchUtility();
            var listViewSheetItem = utility.FindNextStringWithMatch(SheetItemLoader.RefinedListViewSheetItems, SelectedListViewSheetItem, searchTerm, sheetItem => new[]
            {
                sheetItem.Item.DisplayName,
                sheetItem.Item.Barcode ?? "",
                sheetItem.Item.Description ?? ""
            });
            return listViewSheetItem;
        }

        /// <summary>
        /// Called when a photo in the gallery is clicked.
        /// </summary>
        /// <param name="photo">Photo</param>
        /// <param name="view">Property photo view</param>
        /// <param name="pictureUtility">Picture utility</param>
        public void OnPhotoThumbnailClicked(Photo photo, IPropertyPhotoView view, IPictureUtility pictureUtility)
        {
            view.OpenFullscreenPhoto(photo);
        }

        public List<List<Photo>> GetPhotosGroupedByDayForProperty(string propertyId)
        {
            return SheetItemLoader.GetPhotosGroupedByDayForProperty(propertyId);
        }

        /// <summary>
        /// Checks delete permission for this property and photo before showing the image, so the
        /// full-screen view knows whether to offer delete.
        /// </summary>
        public void ShowFullScreenImage(string propertyId, string photoId, string photoPath)
        {
            var deleteAllowed = SheetItemLoader.IsUserAllowedToDeletePhoto(propertyId, photoId);
            ShowFullScreenImageImpl(photoId, photoPath, deleteAllowed);
        }

        public void DeletePhotoMenuItemClicked(IPropertyPhotoView view, string photoId)
        {
            // Confirm before deleting
            view.ShowConfirmDeleteDialog(photoId, "Delete photo", "Are you sure you want to delete this photo?", "Delete", "Cancel");
        }

        /// <summary>
        /// The photo menu only opens when the user may delete the photo; otherwise a long press
        /// does nothing.
        /// </summary>
        public void OnThumbnailLongPress(IPropertyPhotoView view, string photoId)
        {
            if (SheetItemLoader.IsUserAllowedToDeletePhoto(view.PropertyId, photoId))
            {
                view.ShowPhotoMenu(photoId);
            }
        }

        /// <summary>
        /// Called when barcode values are received via Android application intent
        /// </summary>
        /// <param name="barcode"></param>
        public override void OnBarcodeReceivedFromIntent(string barcode)
        {
            JumpToBarcodeMatch(barcode);
        }

        /// <summary>
        /// The ScanForValue setting decides whether Bluetooth input fills a property value or works
        /// like a barcode jump.
        /// </summary>
        public override void OnBluetoothDeviceValueReceived(string value)
        {
            if(ObservationApiContext.Settings.ScanForValue)
            {
                // Treat the scanned value as a property value
                OnPropertyValueScanned(value);
            }
            else
            {
                JumpToBarcodeMatch(value);
            }
        }

        /// <summary>
        /// Searches the refined list first, matching on exact barcode. If that finds nothing, the
        /// whole sheet is searched for parent items only, and the result is marked as outside the
        /// current filter. In Subitems refinement mode that wider search is skipped and the result
        /// stays empty.
        /// </summary>
        public void JumpToBarcodeMatch(string scannedValue)
        {
            var result = new JumpToBarcodeMatchResult(scannedValue);

            // Try to find matching items that are contained in the current filter criteria first
            result.Items = SheetItemLoader.RefinedListViewSheetItems.Where(i => i.Item.Barcode == scannedValue).ToList();

            // If no items where found in the current filter criteria try to get items from the entire sheet
            if (!result.Items.Any())
            {
                // Check if refinement is by subitem. In this case we don't need to update the filter if we don't have an item
                if (SheetItemLoader.ItemRefinement == ItemRefinement.Subitems)
                {
                    result.Items = new List<ListViewSheetItem>();
                }
                else
                {
                    // If this was not by subitem we can try to update the filter
                    result.Items = SheetItemLoader.ListViewSheetItems.Where(i => i.Item.Barcode == scannedValue && i.Item.IsParentItem).ToList();

                    // Mark filtered item
                    result.ItemsAreNotInFilter = true;
                }
            }

            JumpToBarcodeMatchImpl(result);
        }

        /// <summary>
        /// Builds a fresh selectable list and selects the items whose ids match, then applies it as
        /// the filter. Ids that aren't found are ignored. Whether items that were already selected
        /// stay selected depends on what CreateSelectableListViewSheetItems returns.
        /// </summary>
        protected void AddItemsToFilter(List<ListViewSheetItem> items)
        {
            var selectableListItems = SheetItemLoader.CreateSelectableListViewSheetItems();

            foreach (var item in items)
            {
                var listItem = selectableListItems.FirstOrDefault(i => i.ListViewSheetItem.Item.ItemId == item.Item.ItemId);
                if (listItem != null)
                {
                    listItem.Selected = true;
                }
            }
            SheetItemLoader.UpdateFilteredItems(selectableListItems);
        }

        public void HandleSelectedItemFromDialog(IItemSelectionDialog dialog, ListViewSheetItem item)
        {
            HandleSelectedItemFromDialogImpl(dialog, item);
        }

        public virtual string GetPropertyPropertyValueGroupId(string propertyId)
        {
            return SheetItemLoader.GetPropertyPropertyValueGroupId(propertyId, Sheet.PropertyValueGroupId);
        }

        public void OnAfterItemAdded(string itemId, int itemIndex, int? itemCount)
        {
            AfterItemAddedImpl(new ObservationSheetItemsLoader.ListViewSheetItemActionResult(ObservationSheetItemsLoader.ListViewSheetItemActionResult.ResultType.New, itemId, itemIndex, itemCount));
        }

        public void OnAfterItemUpdated(string itemId, int itemIndex, int? itemCount)
        {
            AfterItemUpdatedImpl(new ObservationSheetItemsLoader.ListViewSheetItemActionResult(ObservationSheetItemsLoader.ListViewSheetItemActionResult.ResultType.Updated, itemId, itemIndex, itemCount));
        }
    }
}
