using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// Shows the footer's key/value pairs in the row layout of the item extra info list;
    /// SetFooterItems must be called before the list is laid out.
    /// </summary>
    public class ItemInfoFooterRecyclerViewAdapter : RecyclerView.Adapter
    {
        private List<KeyValuePair<string, string>> _footerItems = new List<KeyValuePair<string, string>>();

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ItemExtraInfoValueViewHolder viewHolder)
            {
                var footerItem = _footerItems[position];
                viewHolder.BindExtraInfoValueView(new ItemExtraInfoValue { Key = footerItem.Key, Value = footerItem.Value });
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ItemInfoListItemView,
                parent, false);
            return new ItemExtraInfoValueViewHolder(itemView);
        }

        public override int ItemCount => _footerItems.Count;

        /// <summary>
        /// Stores the list as it is; the caller redraws with NotifyDataSetChanged.
        /// </summary>
        public void SetFooterItems(List<KeyValuePair<string, string>> footerItems)
        {
            _footerItems = footerItems;
        }
    }
}
