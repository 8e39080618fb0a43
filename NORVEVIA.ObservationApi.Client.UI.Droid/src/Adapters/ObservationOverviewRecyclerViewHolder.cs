/*
 * Binds one grid row, which holds one value-cell holder per property column. BindOverviewItem
 * normally binds the item's existing values. For the context-info current item, or when the value
 * count differs from the cell count, it first clears every cell and has the grid activity rebuild
 * the values. It then sets the row background by comparing the row position with the selected
 * index.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.BaseGrid;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ObservationOverviewRecyclerViewHolder : RecyclerView.ViewHolder
    {
        private ObservationOverviewItem _item;

        private List<ObservationOverviewPropertyValueViewHolder> ValueViewHolders { get; set; }

        public int RowPosition => _rowPosition;

        private int _rowPosition;

        #region Constructor
        public ObservationOverviewRecyclerViewHolder(View itemView, List<ObservationOverviewPropertyValueViewHolder> valueViewHolders) : base(itemView)
        {
            ValueViewHolders = valueViewHolders;
        }
        #endregion

        #region Public methods
        public void BindOverviewItem(ObservationOverviewItem item, BaseGridActivity gridActivity, IEnumerable<SheetPropertyView> properties, int rowPosition, int selectedIndex)
        {
            _item = item;
	        // Stored before binding so that each cell gets this row's position.
	        _rowPosition = rowPosition;
            // For example, with five cells and a value list emptied by ClearItemAtIndex, 0 differs
            // from 5, so the values are rebuilt.
            if (_item.IsContextInfoCurrentItem || _item.ObservationOverviewValues.Count != ValueViewHolders.Count)
            {
                CleanOldValues();
                item = gridActivity.GetObservationOverviewItemValues(properties, item);
                BindOverviewItemToTextViews(item);
            }
            else
            {
                BindOverviewItemToTextViews(_item);
            }

            if (rowPosition == selectedIndex)
            {
                ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.button_selected)));
            }
            else
            {
                ItemView.SetBackgroundColor( Color.White);
            }
        }
        #endregion

        #region Private helper methods
        private void CleanOldValues()
        {
            foreach (var valueViewHolder in ValueViewHolders)
            {
                valueViewHolder.SetObservationOverviewValue(null);
            }
        }

        private void BindOverviewItemToTextViews(ObservationOverviewItem item)
        {
            // The rebuilt item replaces the stored one; a null result leaves the cells cleared.
            _item = item;
            if (_item == null)
                return;

            // Value i goes to cell i, so an item must not have more values than the row has cells.
            for (var valueViewIndex = 0; valueViewIndex < _item.ObservationOverviewValues.Count; valueViewIndex++)
            {
                var overviewValue = _item.ObservationOverviewValues[valueViewIndex];
                var holder = ValueViewHolders[valueViewIndex];
                holder.SetObservationOverviewValue(overviewValue);
	            holder.RowPosition = RowPosition;
            }
        }
        #endregion
    }
}
