/*
 * Feeds a RecyclerView list of sheet items, each shown with a name, an optional description and an
 * optional barcode. OnCreateViewHolder inflates a row, makes the adapter its click listener and
 * stores the holder in the view's Tag. OnBindViewHolder fills the row and styles it by selection
 * and by whether the item is a sub-item. A click finds the holder through the Tag, maps its
 * position back into the current list and raises ListViewSheetItemClicked. SetSheetItems can swap
 * the list, and GetPositionForListViewSheetItem finds an item's row by item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;


namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ListViewSheetItemRecyclerViewAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        private List<ListViewSheetItem> _sheetItems;
        private readonly Context _context;
        private readonly IObservationPresenterBase _presenter;
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Left margins are in pixels, converted from dp once in the constructor: 5 dp for
        /// top-level items and 15 dp for sub-items. The 5 dp value is also used as the right margin
        /// of every row.
        /// </summary>
        private readonly int marginLeftSubItem;
        private readonly bool _isPinnedRowRecyclerView;
        private readonly int marginLeftItem;

						/// <summary>
						/// A pinned-row adapter always reports -1 and ignores writes, so none of
						/// its rows, whose positions start at 0, is ever highlighted. Setting the
						/// value does not redraw any rows by itself.
						/// </summary>
						public int SelectedItemIndex
				    {
				        get
				        {
				            return _isPinnedRowRecyclerView ? -1 : _selectedItemIndex;
				        }
				        set
				        {
				            if (!_isPinnedRowRecyclerView)
				            {
				                _selectedItemIndex = value;
				            }
				        }
				    }
		    private int _selectedItemIndex;

        public event ListViewSheetItemClickedDelegate ListViewSheetItemClicked;

        public delegate void ListViewSheetItemClickedDelegate(ListViewSheetItem value, int position);

        public ListViewSheetItemRecyclerViewAdapter(List<ListViewSheetItem> sheetItems, IObservationPresenterBase presenter, Context context, bool isPinnedRowRecyclerView = false)
        {
            _sheetItems = sheetItems;
            _presenter = presenter;
            _context = context;
            marginLeftItem = (int)DpConverter.DpToPixels(5);
            marginLeftSubItem = (int)DpConverter.DpToPixels(15);

            _isPinnedRowRecyclerView = isPinnedRowRecyclerView;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!(holder is ListViewSheetItemViewHolder sheetItemViewHolder))
            {
                throw new ApplicationException("list view sheet item holder not set");
            }

            var currentItem = _sheetItems[position];

            // The text comes from the presenter when one was given, otherwise straight from the
            // item.
            sheetItemViewHolder.DisplayNameTextView.Text = _presenter != null ? _presenter.GetDisplayName(currentItem) : currentItem.Item.DisplayName;

            var itemDescription = _presenter != null ? _presenter.GetDescription(currentItem) : currentItem.Item.Description;
            // Views are recycled, so both branches must set Visibility explicitly; an empty or
            // null description collapses the view.
            if (string.IsNullOrEmpty(itemDescription))
            {
                sheetItemViewHolder.DescriptionTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                sheetItemViewHolder.DescriptionTextView.Visibility = ViewStates.Visible;
                sheetItemViewHolder.DescriptionTextView.Text = itemDescription;
            }

            var barcodeStr = currentItem.Item.Barcode;

            if (string.IsNullOrEmpty(barcodeStr))
            {
                sheetItemViewHolder.BarcodeTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                sheetItemViewHolder.BarcodeTextView.Visibility = ViewStates.Visible;
                sheetItemViewHolder.BarcodeTextView.Text = barcodeStr;
            }

            // The selected row gets a solid colour. Every other row gets the selector drawable
            // back, which also replaces a colour left over from an earlier bind of this recycled
            // view.
            if (position == SelectedItemIndex)
            {
                sheetItemViewHolder.ItemView.SetBackgroundColor(new Color(ContextCompat.GetColor(_context, Resource.Color.button_selected)));
            }
            else
            {
                sheetItemViewHolder.ItemView.SetBackgroundResource(Resource.Drawable.item_background_selector);
            }
            
            // The content layout's parameters must be RelativeLayout parameters so that the
            // margins below can be changed; any other type throws.
            if (!(sheetItemViewHolder.ContentLinearLayout.LayoutParameters is RelativeLayout.LayoutParams cloneLinearLayoutParams))
            {
                throw new ApplicationException("content linear layout is not of the correct type");
            }

            if (!currentItem.SheetItem.IsSubitem)
            {
                sheetItemViewHolder.DisplayNameTextView.SetTypeface(null, TypefaceStyle.Bold);
            }
            else
            {
                sheetItemViewHolder.DisplayNameTextView.SetTypeface(null, TypefaceStyle.Normal);
            }

            cloneLinearLayoutParams.LeftMargin = currentItem.SheetItem.IsSubitem ? marginLeftSubItem : marginLeftItem;
            cloneLinearLayoutParams.RightMargin = marginLeftItem;

            // Assigning the parameters back is what applies the new margins to the view.
            sheetItemViewHolder.ContentLinearLayout.LayoutParameters = cloneLinearLayoutParams;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ObservationOverviewItemView, parent, false);
            var viewHolder = new ListViewSheetItemViewHolder(itemView);
            // Storing the holder in Tag lets the single OnClick handler find which row was tapped.
            itemView.SetOnClickListener(this);
            itemView.Tag = viewHolder;
            return viewHolder;
        }

        #region IOnClick Impl
        public void OnClick(View v)
        {
            if (v.Tag is ListViewSheetItemViewHolder viewHolder)
            {
                ListViewSheetItem clickedItem = null;

                // An out-of-range position, such as -1, still raises the event, but with a null
                // item.
                if (viewHolder.Position >= 0 && viewHolder.Position < _sheetItems.Count)
                {
                    clickedItem = _sheetItems[viewHolder.Position];
                }
                
                OnListViewSheetItemClicked(clickedItem, viewHolder.Position);
            }
        }
        #endregion

        public override int ItemCount => _sheetItems.Count;

        public void SetSheetItems(List<ListViewSheetItem> sheetItems, bool triggerNotifyDataSetChanged = true)
        {
            // The list reference is stored, not copied. With triggerNotifyDataSetChanged false,
            // the rows keep showing the old data until the caller notifies.
            _sheetItems = sheetItems;

            if (triggerNotifyDataSetChanged)
            {
                NotifyDataSetChanged();
            }
        }

        public int GetPositionForListViewSheetItem(ListViewSheetItem item)
        {
	        using (LogUtils.TimedDebugLog(Log, l => $"GetPositionForListViewSheetItem - finished in {l} ms"))
	        {
		        if (item == null)
			        return -1;

		        if (_sheetItems == null)
		        {
			        Log.Error(m => m("GetPositionForListViewSheetItem - _sheetItems is null"));
			        return -1;
		        }

		        // Matching is by Item.ItemId, not by reference, so an item with the same id from
		        // another list still finds its row. The index of the first match is returned, or
		        // -1 when there is none.
		        var listItem = _sheetItems.FirstOrDefault(i => i.Item.ItemId == item.Item.ItemId);
		        if (listItem == null)
			        return -1;

		        var pos = _sheetItems.IndexOf(listItem);

		        return pos;
	        }
        }

        protected virtual void OnListViewSheetItemClicked(ListViewSheetItem value, int position)
        {
            ListViewSheetItemClicked?.Invoke(value, position);
        }
    }
}
