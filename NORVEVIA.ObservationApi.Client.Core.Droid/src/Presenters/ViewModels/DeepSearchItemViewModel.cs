/*
 * Holds deep-search item rows as reactive cell models. AllItems keeps every model ever added, and
 * Items is the observable collection. AddItems removes duplicate ItemIds within a batch, sorts by
 * DisplayName, wraps each item, and appends it to both lists. Searching matches text against
 * AllItems through each cell's IsResultForSearch.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels
{
    public class DeepSearchItemViewModel : ReactiveObject
    {
        /// <summary>
        /// List of all available Items
        /// </summary>
        public List<DeepSearchItemCellModel> AllItems { get; }

        /// <summary>
        /// Observable list of Filtered Deepsearch items
        /// </summary>
        public RangeObservableCollection<DeepSearchItemCellModel> Items { get; set; }

        public DeepSearchItemViewModel()
        {
            AllItems = new List<DeepSearchItemCellModel>();
            Items = new RangeObservableCollection<DeepSearchItemCellModel>();
        }

        public void AddItems(List<Item> SheetItems)
        {

            // Keeps the first Item for each ItemId in this batch only. For example, [A(id1),
            // B(id2), A'(id1)] becomes [A, B]. Duplicates across separate AddItems calls are not
            // removed.
            var BaseList = SheetItems.GroupBy((x) => x.ItemId).Select((group) => group.First()).ToList();

            //Sort list for GUI presentation
            BaseList.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.Ordinal));

            //Add Items to list
            var NewItems = BaseList.Select((item) => new DeepSearchItemCellModel(item)).ToList();
            AllItems.AddRange(NewItems);

            Items.BeginBulkUpdate();
            // Only the new batch is added, so the earlier items are not added to Items again.
            NewItems.ForEach((item) => { Items.Add(item); });
            Items.EndBulkUpdate();
        }

        /// <summary>
        /// Scans AllItems, not Items, so matches come from every loaded item whatever Items
        /// currently holds.
        /// </summary>
        private IEnumerable<DeepSearchItemCellModel> GetSearchResults(string text) => AllItems.Where((item) => item.IsResultForSearch(text));
    }

    public class DeepSearchItemCellModel : ReactiveObject
    {
        private Item _item = new Item();
        public Item Item
        {
            get => _item;
            set
            {
                // RaiseAndSetIfChanged assigns the field and raises a change notification only
                // when the new value differs. The constructor writes _item directly, so no
                // notification fires there.
                this.RaiseAndSetIfChanged(ref _item, value);
            }
        }

        public DeepSearchItemCellModel(Item Item)
        {
            _item = Item;
        }

        /// <summary>
        /// Compares case-insensitively through ToLower. The display name and description match on a
        /// substring, but the barcode must match exactly. For example, text "ab12" matches barcode
        /// "AB12" but not "AB123". Empty barcodes and descriptions are skipped, while DisplayName
        /// and Text are used unchecked.
        /// </summary>
        public bool IsResultForSearch(string Text)
        {
            return Item.DisplayName.ToLower().Contains(Text.ToLower()) ||
                (!string.IsNullOrEmpty(Item.Barcode) && Item.Barcode.ToLower().Equals(Text.ToLower())) ||
                (!string.IsNullOrEmpty(Item.Description) && Item.Description.ToLower().Contains(Text.ToLower()));

        }
    }
}
