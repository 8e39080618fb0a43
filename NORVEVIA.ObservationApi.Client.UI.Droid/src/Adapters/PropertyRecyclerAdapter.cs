/*
 * Shows an observation's properties as RecyclerView rows, each with a name from the presenter, its
 * value text and a photo indicator. The item list may stay null until SetListViewPropertyItems is
 * called, and while it is null the list has no rows and clicks are ignored. OnCreateViewHolder
 * stores each PropertyViewHolder in its row's Tag and registers the adapter as the row's click
 * listener. OnBindViewHolder records the bound position on the holder, which lets OnClick map a
 * tapped row back to its item and raise OnListViewPropertyItemClicked. UpdateListViewPropertyItem
 * changes one listed item in place and redraws only that row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using System.Globalization;


namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class PropertyRecyclerAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        /// <summary>
        /// Null until a list comes through the constructor or SetListViewPropertyItems; ItemCount,
        /// OnBindViewHolder, OnClick and UpdateListViewPropertyItem all treat null as an empty
        /// list.
        /// </summary>
        private List<ListViewPropertyItem> _listViewPropertyItems;
        private readonly IObservationPresenter _presenter;

        public delegate void ListViewPropertyItemClicked(ListViewPropertyItem propertyItem, int position);

        public event ListViewPropertyItemClicked OnListViewPropertyItemClicked;

        public PropertyRecyclerAdapter(IObservationPresenter presenter,
            IEnumerable<ListViewPropertyItem> items = null)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException(nameof(presenter));
            }

            // update adapter with current list
            if (items != null) _listViewPropertyItems = items.ToList();

            _presenter = presenter;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var propertyViewHolder = holder as PropertyViewHolder;
            if (propertyViewHolder == null)
                throw new ApplicationException("view holder is not a PropertyViewHolder");
            if (_listViewPropertyItems == null) return;

            var item = _listViewPropertyItems[position];
            // Saved on the holder because OnClick only receives the row view; it reads this
            // position to find the clicked item.
            propertyViewHolder.ItemPosition = position;
            propertyViewHolder.PropertyNameTextView.Text = _presenter.GetPropertyName(item.Property);
            propertyViewHolder.PropertyValueTextView.Text = item.PropertyValueString;

            // Where the current culture's decimal separator is ',', every '.' in the value text is
            // replaced, so "12.5" is shown as "12,5".
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                propertyViewHolder.PropertyValueTextView.Text = propertyViewHolder.PropertyValueTextView.Text.Replace('.', ',');
            }

            // A null or empty value hides the value view entirely, leaving only the name and the
            // photo indicator.
            propertyViewHolder.PropertyValueTextView.Visibility = string.IsNullOrEmpty(item.PropertyValueString) ? ViewStates.Gone : ViewStates.Visible;

            propertyViewHolder.PhotoIndicatorImageView.SetImageResource(item.HasPhoto ? Resource.Drawable.obsapi_photo_indicator : Resource.Drawable.obsapi_photo_indicator_grey);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.OberservationPropertiesListItemView, parent, false);
            var vh = new PropertyViewHolder(itemView);

            // The adapter itself is the one click listener for every row; the Tag set below lets
            // OnClick get the holder back from the view.
            itemView.SetOnClickListener(this);

            itemView.Tag = vh;
            return vh;
        }

        public override int ItemCount
        {
            get
            {
                if (_listViewPropertyItems == null)
                    return 0;
                return _listViewPropertyItems.Count;
            }
        }

        public void OnClick(View v)
        {
            if (_listViewPropertyItems == null) return;
            var viewItem = v.Tag as PropertyViewHolder;

            if (viewItem != null)
                if (OnListViewPropertyItemClicked != null)
                    OnListViewPropertyItemClicked(_listViewPropertyItems[viewItem.ItemPosition],
                        viewItem.ItemPosition);
        }


        /// <summary>
        /// Copies the items into a new list and redraws all rows; items must not be null, since
        /// ToList is called on it directly.
        /// </summary>
        public void SetListViewPropertyItems(IEnumerable<ListViewPropertyItem> items)
        {
            _listViewPropertyItems = items.ToList();
            NotifyDataSetChanged();
        }

        public void UpdateListViewPropertyItem(ListViewPropertyItem item)
        {
            if (_listViewPropertyItems == null)
                return;

            // Matches on PropertyId, so the caller may pass a different ListViewPropertyItem
            // instance for the same property. Only HasPhoto and the value string are copied onto
            // the listed item.
            var existingItem = _listViewPropertyItems.FirstOrDefault(i => i.Property.PropertyId == item.Property.PropertyId);

            if (existingItem == null)
                throw new ApplicationException("PropertyRecyclerAdapter - UpdateListViewPropertyItem: Unable to update property - item is not in list");

            existingItem.HasPhoto = item.HasPhoto;
            existingItem.PropertyValueString = item.PropertyValueString;

            // Stores the value with ',' already swapped in; the same replacement in
            // OnBindViewHolder then leaves it unchanged.
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                existingItem.PropertyValueString = existingItem.PropertyValueString?.Replace('.', ',');
            }


            // Only the row holding the updated item is rebound, not the whole list.
            var index = _listViewPropertyItems.IndexOf(existingItem);

            NotifyItemChanged(index);
        }
    }

    /// <summary>
    /// Holds the row's child views, looked up once per inflated row, plus the adapter position the
    /// row was last bound to.
    /// </summary>
    public class PropertyViewHolder : RecyclerView.ViewHolder
    {
        public ImageView PhotoIndicatorImageView { get; set; }
        public TextView PropertyValueTextView { get; set; }
        public TextView PropertyNameTextView { get; set; }
        public int ItemPosition { get; set; }

        public PropertyViewHolder(View itemView) : base(itemView)
        {
            PropertyNameTextView = itemView.FindViewById<TextView>(Resource.Id.propertyNameText);
            PropertyValueTextView = itemView.FindViewById<TextView>(Resource.Id.propertyValueText);
            PhotoIndicatorImageView = itemView.FindViewById<ImageView>(Resource.Id.photoIndicatorView);
        }
    }
}
