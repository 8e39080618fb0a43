using System;
using System.Collections.Specialized;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// The items of the deep search in rows of DeepSearchItemViewHolder. It shows the view model's
    /// Items as they stand: a search narrows that collection, and its change notice redraws the list.
    /// </summary>
    public class DeepSearchItemRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly RangeObservableCollection<DeepSearchItemCellModel> _items;
        private readonly Action<Item> _onItemClicked;

        public DeepSearchItemRecyclerAdapter(RangeObservableCollection<DeepSearchItemCellModel> items, Action<Item> onItemClicked)
        {
            _items = items;
            _onItemClicked = onItemClicked;
            _items.CollectionChanged += OnItemsChanged;
        }

        public override int ItemCount => _items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DeepSearchItemView, parent, false);
            return new DeepSearchItemViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = _items[position].Item;
            ((DeepSearchItemViewHolder)holder).BindItem(item, () => _onItemClicked(item));
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged();
        }
    }
}
