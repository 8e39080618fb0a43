using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Java.Lang;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.SelectableRecyclerViewAdapter
{
    /// <summary>
    /// Single-choice list of id/name pairs with a text filter; the chosen row is highlighted like
    /// a code table entry, and an extra last row offers adding a new entry when allowed.
    /// </summary>
    public class SelectableRecyclerViewAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        private const int ViewTypeItem = 0;
        private const int ViewTypeAdd = 1;

        private readonly Context _context;
        private readonly IOnClickListener _listener;
        private readonly List<KeyValuePair<string, string>> _originalItems;
        private readonly bool _addAllowed;
        private readonly bool _highlightSelectedItem;
        private readonly SelectableItemsFilter _filter;
        private List<KeyValuePair<string, string>> _items;
        private string _selectedId;

        public SelectableRecyclerViewAdapter(Context context, IOnClickListener listener, List<KeyValuePair<string, string>> items,
            string selectedId, bool addAllowed, bool highlightSelectedItem)
        {
            _context = context;
            _listener = listener;
            // Both lists start as the same instance; only a published filter result replaces
            // _items.
            _originalItems = items;
            _items = items;
            _selectedId = selectedId;
            _addAllowed = addAllowed;
            _highlightSelectedItem = highlightSelectedItem;
            _filter = new SelectableItemsFilter(this);
        }

        public Filter Filter => _filter;

        /// <summary>
        /// The add row follows the (filtered) items.
        /// </summary>
        public override int ItemCount => _items.Count + (_addAllowed ? 1 : 0);

        public override int GetItemViewType(int position)
        {
            return position < _items.Count ? ViewTypeItem : ViewTypeAdd;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PropertyListItemView, parent, false);
            var viewHolder = new SelectableItemViewHolder(itemView);
            itemView.SetOnClickListener(this);
            // The holder is the tag so the shared click listener can find the tapped position.
            itemView.Tag = viewHolder;
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (SelectableItemViewHolder)holder;

            if (GetItemViewType(position) == ViewTypeAdd)
            {
                viewHolder.Bind("+ Add", false, _context);
                return;
            }

            var item = _items[position];
            viewHolder.Bind(item.Value, _highlightSelectedItem && item.Key == _selectedId, _context);
        }

        public void OnClick(View v)
        {
            if (!(v.Tag is SelectableItemViewHolder holder) || holder.AdapterPosition == RecyclerView.NoPosition)
            {
                return;
            }

            var position = holder.AdapterPosition;
            if (GetItemViewType(position) == ViewTypeAdd)
            {
                _listener.OnAddItemClicked();
                return;
            }

            _selectedId = _items[position].Key;
            NotifyDataSetChanged();
            _listener.OnUserClicked(_selectedId);
        }

        public interface IOnClickListener
        {
            /// <summary>
            /// itemId is the key of the tapped row, which may be null (e.g. a "none" row).
            /// </summary>
            void OnUserClicked(string itemId);

            void OnAddItemClicked();
        }

        private class SelectableItemViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _txtName;

            public SelectableItemViewHolder(View itemView) : base(itemView)
            {
                _txtName = itemView.FindViewById<TextView>(Resource.Id.displayName);
            }

            /// <summary>
            /// Both colours are set on every bind because a recycled row may carry the highlight
            /// of another row.
            /// </summary>
            public void Bind(string name, bool selected, Context context)
            {
                _txtName.Text = name;
                ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(context, selected ? Resource.Color.codetable_highlight : Resource.Color.codetable_normal)));
                _txtName.SetTextColor(new Color(ContextCompat.GetColor(context, selected ? Resource.Color.white : Resource.Color.black)));
            }
        }

        private class SelectableItemsFilter : Filter
        {
            private readonly SelectableRecyclerViewAdapter _adapter;

            public SelectableItemsFilter(SelectableRecyclerViewAdapter adapter)
            {
                _adapter = adapter;
            }

            /// <summary>
            /// Case-insensitive substring match on the name against the full list; an empty text
            /// keeps every row.
            /// </summary>
            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                var results = new FilterResults();
                if (constraint == null)
                {
                    return results;
                }

                var text = constraint.ToString().ToLower();
                var filteredItems = _adapter._originalItems
                    .Where(i => (i.Value ?? string.Empty).ToLower().Contains(text))
                    .ToList();

                // Items travel as Java objects because FilterResults only carries Java objects.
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

                using (var values = results.Values)
                {
                    _adapter._items = values.ToArray<Object>()
                        .Select(o => o.ToNetObject<KeyValuePair<string, string>>())
                        .ToList();
                }

                _adapter.NotifyDataSetChanged();
            }
        }
    }
}
