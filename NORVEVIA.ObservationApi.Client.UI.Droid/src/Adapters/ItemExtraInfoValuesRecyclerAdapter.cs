/*
 * Binds an array of ItemExtraInfoValue entries to RecyclerView rows; SetExtraInfoValueViews swaps
 * in a new array and makes the view rebind every row.
 */
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ItemExtraInfoValuesRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Starts null, so SetExtraInfoValueViews must run before the RecyclerView queries
        /// ItemCount.
        /// </summary>
        ItemExtraInfoValue[] _items;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left unbound without an error.
            if (holder is ItemExtraInfoValueViewHolder viewHolder)
            {
                viewHolder.BindExtraInfoValueView(_items[position]);
            }
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ItemInfoListItemView,
                parent, false);
            ItemExtraInfoValueViewHolder vh = new ItemExtraInfoValueViewHolder(itemView);
            return vh;
        }
        public override int ItemCount => _items.Length;

        public void SetExtraInfoValueViews(ItemExtraInfoValue[] extraInfoValues)
        {
            _items = extraInfoValues;
            NotifyDataSetChanged(); // this updates the view so that any changes to underlying data are picked up
        }
    }
}
