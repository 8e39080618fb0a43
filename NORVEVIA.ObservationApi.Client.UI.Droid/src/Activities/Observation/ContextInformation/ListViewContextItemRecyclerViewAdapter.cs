/*
 * Shows a list of context information items in a RecyclerView, one row per item with only the
 * item's name visible. OnCreateViewHolder inflates the ContextItemView layout into a
 * ListViewSheetItemViewHolder, and OnBindViewHolder requires that holder type and fills it from
 * the item at the given position.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ContextInformation
{
    internal class ListViewContextItemRecyclerViewAdapter : RecyclerView.Adapter
    {        
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kept as the caller's own list, so ItemCount and binding follow whatever that list holds.
        /// </summary>
        private List<ContextInformationItem> _items;
        private Context _context;

        public ListViewContextItemRecyclerViewAdapter(List<ContextInformationItem> items, Context context)
        {
            _items = items;
            _context = context;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Any other holder type throws, since only holders from OnCreateViewHolder carry these
            // text views.
            if (!(holder is ListViewSheetItemViewHolder))
            {
                throw new ApplicationException("list view sheet item holder not set");
            }

            var item = _items[position];
            var listViewSheetHolder = (ListViewSheetItemViewHolder)holder;
            listViewSheetHolder.DisplayNameTextView.Text = item.Name;
            // Hidden on every bind, so a recycled row never shows a description.
            listViewSheetHolder.DescriptionTextView.Visibility = ViewStates.Gone;

            return;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ContextItemView, parent, false);
            var itemViewHolder = new ListViewSheetItemViewHolder(itemView);

            // Storing the holder as the view's tag lets it be found from the view itself.
            itemView.Tag = itemViewHolder;

            return itemViewHolder;
        }

        public override int ItemCount { get { return _items.Count; } }
    }
}
