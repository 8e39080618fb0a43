/*
 * Sets up a horizontal RecyclerView for key/value footer items and replaces its contents on
 * request. The constructor installs the layout manager and adapter, and SetFooterItems then gives
 * that adapter a new list and forces a full rebind.
 */
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class ItemInfoFooterHelper
    {
        private readonly RecyclerView _footerItemInfoRecyclerView;

        /// <summary>
        /// Read back from the RecyclerView on each use rather than stored. It is null if the view
        /// is null or holds a different adapter type.
        /// </summary>
        private ItemInfoFooterRecyclerViewAdapter Adapter
        {
            get { return _footerItemInfoRecyclerView?.GetAdapter() as ItemInfoFooterRecyclerViewAdapter; }
        }

        public ItemInfoFooterHelper(Context context, RecyclerView footerItemInfoRecyclerView)
        {
            _footerItemInfoRecyclerView = footerItemInfoRecyclerView;

            var lm = new LinearLayoutManager(context, LinearLayoutManager.Horizontal, false);

            _footerItemInfoRecyclerView.SetLayoutManager(lm);

            var adapter = new ItemInfoFooterRecyclerViewAdapter();

            _footerItemInfoRecyclerView.SetAdapter(adapter);
        }
        
        public void SetFooterItems(List<KeyValuePair<string, string>> footerItems)
        {
            Adapter.SetFooterItems(footerItems);
            // Full refresh: every row is rebound, because the whole list was replaced.
            Adapter.NotifyDataSetChanged();
        }
    }
}
