using System;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using static NORVEVIA.ObservationApi.Client.Core.BluetoothPresenterBase;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    /// <summary>
    /// Presenter for deep search teh
    /// </summary>
    public class DeepSearchPresenter : SheetOverviewPresenter, IDeepSearchPresenter
    {


        #region Constants
        /// <summary>
        /// Button and dialog texts for the deep search flow. They are public constants so views can
        /// show them and compare against them.
        /// </summary>
        public const string GotoItemText = "Goto Item";
        public const string ItemNotInYourFilterText = @"This is an item that is currently not in your filter and cannot be opened from here";
        public const string AddToFilterAndContinueText = "Add to filter and continue";
        public const string YesText = "Yes";
        public const string NoText = "No";
        public const string CancelText = "Cancel";
        #endregion

        /// <summary>
        /// The constructor opens this context once, and every query and loader reload in this
        /// presenter uses it.
        /// </summary>
        private DbContext ctx { get; set; }

        /// <summary>
        /// Item that is being searched for
        /// </summary>
        public Item Item { get; set; }

        /// <summary>
        /// The presenter only stores this flag. Any effect it has comes from the views that set or
        /// read it.
        /// </summary>
        public bool isUsedInSingleTableView { get; set; }

        /// <summary>
        /// This view is set in OnResumeBluetoothView. It stays null until then, which is why the
        /// Bluetooth callbacks below use null-conditional calls.
        /// </summary>
        IHasBluetoothDeviceSelectorOptionView ActiveView { get; set; }

        /// <summary>
        /// The base class reads ActiveBluetoothView for connect and disconnect checks. This
        /// override routes those checks to the view that resumed most recently.
        /// </summary>
        public override IHasBluetoothDeviceSelectorOptionView ActiveBluetoothView
        {
            get => ActiveView;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contextId"></param>
        public DeepSearchPresenter(string contextId) : base(contextId)
        {
            ctx = ObservationApiContext.DbContextFactory.Create();
        }

        public void OnResumeBluetoothView(IHasBluetoothDeviceSelectorOptionView view)
        {
            ActiveView = view;
        }

        
        /// <summary>
        /// Retrieve all items in the application
        /// </summary>
        /// <param name="UserId">Current user Id</param>
        /// <returns>Item List</returns>
        public List<Item> GetAllItems(string UserId)
        {
            // The query result is materialised with ToList, so later changes to the database do
            // not change the returned list.
            return ctx.GetItemsForUser(UserId).ToList();
        }

        /// <summary>
        /// Retrieve all items in the sheets selected trial based on selected location
        /// </summary>
        /// <param name="TrialId">Current sheets trial id</param>
        /// <param name="LocationId">Current sheets locationId (can be null)</param>
        /// <param name="UserId">Current user Id</param>
        /// <returns>Item List</returns>
        public List<SelectedLocationTrialItem> GetFilteredItemsForSheet(string trialId, string locationId, string userId)
        {
            return ctx.GetSelectedItems(trialId, locationId, userId).ToList();
        }

        /// <summary>
        /// Retrieves the Trial for the selected item
        /// </summary>
        /// <param name="ItemId">The items item id</param>
        /// <param name="UserId">logged in user id</param>
        /// <returns>Items Trial</returns>
        public Trial GetTrialForItemId(string ItemId, string UserId)
        {
            // The query returns a sequence. Only the first trial is used, and null comes back when
            // the item belongs to no trial for this user.
            return ctx.GetTrialItemForItemId(ItemId, UserId).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the Sheets for the currently selected Item
        /// </summary>
        /// <param name="ItemId">Selected items itemId</param>
        /// <param name="UserId">Loggedin User id</param>
        /// <returns>List of Sheets</returns>
        public List<TrialSheet> GetTrialsForSheetItem(string ItemId, string UserId)
        {
            var trialSheets = ctx.GetSheetsForTrialItem(ItemId, UserId).ToList();
            // Each TrialSheet is cast to Sheet so InitializePropertyValueGroups can fill in the
            // property value groups. The same sheet objects are then returned to the caller.
            InitializePropertyValueGroups(ctx, trialSheets.Select((TrialSheet) => { return (Sheet)TrialSheet; }).ToList());
            return trialSheets;
        }

        /// <summary>
        /// Retrieves the sheet for the selected sheetId
        /// </summary>
        /// <param name="SheetId">sheet Id for retrieval</param>
        /// <returns>Sheet</returns>
        public v_SheetItem GetSheetItem(string SheetId)
        {
           // Item must be set before this call, because Item.ItemId is read without a null check.
           return ctx.GetSheetItemForSheetWithItem(SheetId, Item.ItemId);
        }

        /// <summary>
        /// The shared loader on the context is created once and then re-initialised for the given
        /// sheet on every call. Any earlier sheet state in it is replaced.
        /// </summary>
        protected ObservationSheetItemsLoader SheetItemLoader(string sheetId, string userId)
        {
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
            ObservationApiContext.SheetItemLoader.InitializeForSheetId(userId, sheetId);
            ObservationApiContext.SheetItemLoader.InitializeItemsForSheet(sheetId);

            return ObservationApiContext.SheetItemLoader;
        }

        /// <summary>
        /// Check if the item is being shown in the given sheet
        /// </summary>
        /// <param name="sheet">The sheet to evaluate</param>
        /// <param name="userId">the current logged in user Id</param>
        /// <param name="item">The item to search for in the list</param>
        /// <returns></returns>
        public bool PropertyInFilter(Sheet sheet, string userId, ListViewSheetItem item)
        {
            // This check changes the shared loader state: it selects the item and refines the
            // list. LoadInitialSheetData at the end puts the sheet data back afterwards.
            var loader = SheetItemLoader(sheet.SheetId, userId);
            loader.SelectedListViewSheetItem = item;
            loader.LoadItemPropertyValuesForCurrentItem(userId);
            // The refined list is rebuilt for the selected item before the check for membership.
            loader.UpdateRefinedSheetItems(out string info, true);
            // RefinedListViewSheetItems may be null. In that case flag is null and the method
            // returns false.
            var flag = loader.RefinedListViewSheetItems?.Where((x) => x.Item.ItemId == item.Item.ItemId)?.Any();
            // This reload has to follow the check, so the loader does not keep the temporary
            // selection and refinement used here.
            loader.LoadInitialSheetData(ctx, sheet.SheetId, userId);

            // This is true only when the refined list exists and contains the item.
            return flag.HasValue && flag == true;
        }

        /// <summary>
        /// reset sheet filter for user on selected sheet
        /// </summary>
        public void ResetFilter(Sheet sheet, string userId)
        {
            var loader = SheetItemLoader(sheet.SheetId, userId);

            // The filter is cleared with operator None and both item refinements. The settings are
            // saved before the sheet data is reloaded with the cleared filter.
            loader.RefinementFilterOptions = new RefinementFilterOptions()
            {
                FilterOperator = RefineFilterOperator.None
            };
            loader.ItemRefinement = ItemRefinement.Both;
            loader.SaveSheetRefinementSettings();
            loader.LoadInitialSheetData(ctx, sheet.SheetId, userId);
        }

        /// <summary>
        /// add all item in deepsearch that are not becoming from sheet to selected filer
        /// </summary>
        /// <param name="items">List of Items currently on sheet</param>
        public void AddItemsToFilter(List<ListViewSheetItem> items, Sheet sheet, string userId)
        {
            // All selectable items for the sheet are built first, and then the ones passed in are
            // marked as selected.
            var loader = SheetItemLoader(sheet.SheetId, userId);

            var selectableItems = loader.CreateSelectableListViewSheetItems();
            foreach (var item in items)
            {
                // Items are matched by ItemId. Items that cannot be selected on this sheet are
                // skipped silently, and duplicates just set Selected again.
                var element = selectableItems.FirstOrDefault((i) => i.ListViewSheetItem.Item.ItemId == item.Item.ItemId);

                if(element != null)
                {
                    element.Selected = true;
                }
            }

            // The filter is updated from the full selectable list, so items that were already
            // selected stay in the filter.
            loader.UpdateFilteredItems(selectableItems, sheet, userId);

            // The sheet data is reloaded so the loader shows the new filter.
            loader.LoadInitialSheetData(ctx, sheet.SheetId, userId);
        }

        protected override void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction)
        {
            ActiveView?.ShowBluetoothErrorMessage(message, actionText, buttonAction);
        }

        protected override void OnBluetoothDeviceDisconnectedImpl()
        {
            ActiveView?.OnBluetoothDeviceDisconnected();
        }

        protected override void OnBluetoothDeviceConnectedImpl(ObservationBluetoothDevice device)
        {
            ActiveView?.OnBluetoothDeviceConnected(device);
        }

        public override void OnBarcodeReceivedFromIntent(string barcode)
        {
            ActiveView?.OnPropertyValueScanned(barcode);
        }

        public override void OnPropertyValueScanned(string scannedValue)
        {
            ActiveView?.OnPropertyValueScanned(scannedValue);
        }

        /// <summary>
        /// Values from Bluetooth devices go the same way as scanned values, so the view handles
        /// both sources the same way.
        /// </summary>
        public override void OnBluetoothDeviceValueReceived(string value)
        {
            OnPropertyValueScanned(value);
        }
    }
}
