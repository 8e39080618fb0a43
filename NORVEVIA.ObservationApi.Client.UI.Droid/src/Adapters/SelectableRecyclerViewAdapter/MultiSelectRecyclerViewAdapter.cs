/*
 * Shows a filterable multi-choice list: _originalItems keeps the full list, _items the rows now
 * shown, and MultiSelectItemsFilter rebuilds _items from _originalItems on each pass. A row tap
 * flips the item's Selected flag, redraws that row and reports the id with its new state to the
 * listener, so the listener learns each toggle as it happens. Filtered items pass from the filter
 * to the adapter as a Java array and are converted back on publish.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Java.Lang;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;
using Object = Java.Lang.Object;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.SelectableRecyclerViewAdapter
{
    /// <summary>
    /// Multi-choice list with a text filter; a tap toggles the row's Selected flag, which is
    /// shown with the same colour as the selected item in the observation lists.
    /// </summary>
    public class MultiSelectRecyclerViewAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        private readonly IOnClickListener _listener;
        /// <summary>
        /// The same list instance as _items until a filter result is published. The filter always
        /// searches this full list, so narrowing and then widening the text brings rows back.
        /// </summary>
        private readonly List<MultiSelectRecylerViewItem> _originalItems;
        private readonly MultiSelectItemsFilter _filter;
        /// <summary>
        /// Replaced, never edited in place, by PublishResults. The positions used in OnClick index
        /// into this list, so they refer to the filtered rows.
        /// </summary>
        private List<MultiSelectRecylerViewItem> _items;

        public MultiSelectRecyclerViewAdapter(IOnClickListener listener, List<MultiSelectRecylerViewItem> items)
        {
            _listener = listener;
            _originalItems = items;
            _items = items;
            _filter = new MultiSelectItemsFilter(this);
        }

        public Filter Filter => _filter;

        public override int ItemCount => _items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ObservationOverviewItemView, parent, false);
            var viewHolder = new ListViewSheetItemViewHolder(itemView);
            itemView.SetOnClickListener(this);
            itemView.Tag = viewHolder;
            return viewHolder;
        }

        /// <summary>
        /// Every view state is set on each bind because recycled holders keep the last row's look.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ListViewSheetItemViewHolder)holder;
            var item = _items[position];

            viewHolder.DisplayNameTextView.Text = item.Name;
            viewHolder.DescriptionTextView.Text = item.Description;
            viewHolder.DescriptionTextView.Visibility = string.IsNullOrEmpty(item.Description) ? ViewStates.Gone : ViewStates.Visible;
            // The shared item layout has a barcode line that these rows never use.
            viewHolder.BarcodeTextView.Visibility = ViewStates.Gone;

            // A selected row gets a flat colour, which replaces the selector drawable. An
            // unselected row gets the selector back, so its pressed look returns after
            // deselecting.
            if (item.Selected)
            {
                viewHolder.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(viewHolder.ItemView.Context, Resource.Color.button_selected)));
            }
            else
            {
                viewHolder.ItemView.SetBackgroundResource(Resource.Drawable.item_background_selector);
            }
        }

        public void OnClick(View v)
        {
            // AdapterPosition is NoPosition while the holder is being removed or a data set change
            // is pending, such as just after a filter publish. Such taps are dropped instead of
            // indexing _items with -1.
            if (!(v.Tag is ListViewSheetItemViewHolder holder) || holder.AdapterPosition == RecyclerView.NoPosition)
            {
                return;
            }

            var item = _items[holder.AdapterPosition];
            item.Selected = !item.Selected;
            // Only this row is redrawn. The listener is called after the flag is flipped, so it
            // receives the new state.
            NotifyItemChanged(holder.AdapterPosition);
            _listener.OnItemClicked(item.Id, item.Selected);
        }

        public interface IOnClickListener
        {
            void OnItemClicked(string itemId, bool newSelectedState);
        }

        public class MultiSelectRecylerViewItem
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public bool Selected { get; set; }
        }

        private class MultiSelectItemsFilter : Filter
        {
            private readonly MultiSelectRecyclerViewAdapter _adapter;

            public MultiSelectItemsFilter(MultiSelectRecyclerViewAdapter adapter)
            {
                _adapter = adapter;
            }

            /// <summary>
            /// Case-insensitive substring match on name or description against the full list. The
            /// item objects are shared, so a selection made while filtered stays when the filter
            /// changes.
            /// </summary>
            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                var results = new FilterResults();
                // A null constraint returns results with null Values, which PublishResults treats
                // as nothing to apply, so the shown list stays as it was. An empty string, by
                // contrast, matches every item.
                if (constraint == null)
                {
                    return results;
                }

                // For example, the text "Oak" becomes "oak" and matches an item named "Red Oak" or
                // one whose description contains "oak tree". A null name or description counts as
                // empty.
                var text = constraint.ToString().ToLower();
                var filteredItems = _adapter._originalItems
                    .Where(i => (i.Name ?? string.Empty).ToLower().Contains(text) ||
                                (i.Description ?? string.Empty).ToLower().Contains(text))
                    .ToList();

                results.Values = FromArray(filteredItems.Select(i => i.ToJavaObject()).ToArray());
                results.Count = filteredItems.Count;
                return results;
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                if (results?.Values == null)
                {
                    return;
                }

                // The Java array is disposed once the items are converted back to .NET objects.
                using (var values = results.Values)
                {
                    _adapter._items = values.ToArray<Object>()
                        .Select(o => o.ToNetObject<MultiSelectRecylerViewItem>())
                        .ToList();
                }

                // A full redraw, since the row count and positions can change in any way between
                // filter results.
                _adapter.NotifyDataSetChanged();
            }
        }
    }
}
