/*
 * Declares the presenter for deep search across items, trials and sheets. It lists all of a user's
 * items, the filtered items for a trial and location, the trials an item belongs to, and a single
 * sheet item. A per-sheet, per-user filter is managed through ResetFilter, AddItemsToFilter and
 * PropertyInFilter. It also exposes the current Item, a Translator and a flag for use in a single
 * table view.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Sheets;
using NORVEVIA.ObservationApi.Client.Core.Translations;


namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IDeepSearchPresenter 
    {
        Item Item { get; set; }

        bool isUsedInSingleTableView { get; set; }
        void OnResumeBluetoothView(IHasBluetoothDeviceSelectorOptionView view);

        List<Item> GetAllItems(string UserId);
        List<SelectedLocationTrialItem> GetFilteredItemsForSheet(string trialId, string locationId, string userId);

        void ResetFilter(Sheet sheet, string userId);

        bool PropertyInFilter(Sheet sheet, string userId, ListViewSheetItem item);

        List<TrialSheet> GetTrialsForSheetItem(string ItemId, string UserId);
        /// <summary>
        /// Takes only a sheet id, unlike IObservationPresenter.GetSheetItem, which takes both a
        /// sheet id and an item id.
        /// </summary>
        v_SheetItem GetSheetItem(string SheetId);

        Translator Translator { get; }

        void AddItemsToFilter(List<ListViewSheetItem> items, Sheet sheet, string userId);

        Trial GetTrialForItemId(string ItemId, string UserId);
    }
}
