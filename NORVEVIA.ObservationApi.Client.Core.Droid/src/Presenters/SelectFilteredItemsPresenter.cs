/*
 * Drives a filter screen where the user ticks items from a list. OnCreate records a view in
 * analytics, builds the selectable list from the context's sheet item loader and tells the view to
 * redraw. SelectItem, DeselectItem and ResetFilter then change the Selected flag on entries of
 * that list, which this presenter holds as its only state. Save hands the list back to the loader
 * and closes the view with true, while Cancel closes it with false. OnCreate must run first,
 * because the other methods use the list it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class SelectFilteredItemsPresenter : PresenterBase, ISelectFilteredItemsPresenter
    {
        /// <summary>
        /// Stays null until OnCreate runs; select, deselect and reset throw if called before then.
        /// </summary>
        private List<SelectableListViewSheetItem> _selectableListViewSheetItems;

        public List<SelectableListViewSheetItem> SelectableListViewSheetItems
        {
            get { return _selectableListViewSheetItems; }
        }

        /// <summary>
        /// All three labels join fixed English text to the translated item label.
        /// </summary>
        public string Title => "Filter " + Translator.Translate(TranslatorConstants.Items, TranslationOutputStyle.Default);

        public string Subtitle => "Selecting none shows all " + Translator.Translate(TranslatorConstants.Items, TranslationOutputStyle.Default);

        public string SearchPlaceholderText => "Search " + Translator.Translate(TranslatorConstants.Items, TranslationOutputStyle.Default);

        public SelectFilteredItemsPresenter(string contextId) : base(contextId)
        {
        }

        public void OnCreate(ISelectFilteredItemsView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.FilterItemsSelection);
            _selectableListViewSheetItems = ObservationApiContext.SheetItemLoader.CreateSelectableListViewSheetItems();
            view.OnItemsUpdated();
        }

        public void Save(ISelectFilteredItemsView view)
        {
            // Only Save passes the changed flags to the loader; Cancel leaves them set in this
            // list but unsent.
            ObservationApiContext.SheetItemLoader.UpdateFilteredItems(_selectableListViewSheetItems);
            view.Close(true);
        }

        public void Cancel(ISelectFilteredItemsView view)
        {
            view.Close(false);
        }

        public void DeselectItem(SelectableListViewSheetItem item)
        {
            // Matches on ItemId, so the argument may be a different instance than the list entry
            // that gets changed.
            var updateItem = _selectableListViewSheetItems.FirstOrDefault(i => i.ListViewSheetItem.Item.ItemId == item.ListViewSheetItem.Item.ItemId);
            updateItem.Selected = false;
        }

        public void SelectItem(SelectableListViewSheetItem item)
        {
            var updateItem = _selectableListViewSheetItems.FirstOrDefault(i => i.ListViewSheetItem.Item.ItemId == item.ListViewSheetItem.Item.ItemId);
            updateItem.Selected = true;
        }

        public void ResetFilter(ISelectFilteredItemsView view)
        {
            // Clears flags in place instead of reloading, so nothing reaches the loader until
            // Save.
            foreach (var item in _selectableListViewSheetItems)
            {
                item.Selected = false;
            }
            view.OnItemsUpdated();
        }
    }
}
