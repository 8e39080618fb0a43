/*
 * Drives the value grid, in which each row is a horizontal strip of fixed-width cells, one per
 * property, built in code when a row view is created. OnCreateViewHolder builds the cells and
 * their holders. OnBindViewHolder hands the item, the grid activity, the properties and the
 * selected index to the row holder. Each cell's click comes back to OnClick through the cell's
 * Tag, and clicks on editable cells go on to the listener set with SetValueViewClickedListener. A
 * pinned-row instance uses a fixed layout, ignores selection and never drops to two text lines.
 */
using System;
using System.Collections.Generic;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.BaseGrid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ObservationOverviewRecylcerAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        #region Fields
        private List<ObservationOverviewItem> _overviewItems;
        private IOnValueViewClickedListener _valueViewClickedListener;
        private int _selectedItemIndex;
        /// <summary>
        /// This many cells are built into each row, so it must be at least the number of values any
        /// bound item carries.
        /// </summary>
        private readonly int _propertyCount;
        private readonly int _columnWidth;
        private readonly IEnumerable<SheetPropertyView> _properties;
        private readonly bool _isPinnedRowRecyclerView;
        private BaseGridActivity _gridActivity;
        #endregion

        #region Properties
	    /// <summary>
	    /// A pinned-row adapter reports -1 and ignores writes, so none of its rows is shown as
	    /// selected. Setting the value only affects rows bound afterwards.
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
        #endregion

        #region Constructor
        public ObservationOverviewRecylcerAdapter(List<ObservationOverviewItem> overviewItems, int propertyCount, int columnWidth, IEnumerable<SheetPropertyView> properties, BaseGridActivity gridActivity, bool isPinnedRowRecyclerView = false)
        {
            _propertyCount = propertyCount;
            _gridActivity = gridActivity;
            _properties = properties;
            _overviewItems = overviewItems;
            _columnWidth = columnWidth;
            _isPinnedRowRecyclerView = isPinnedRowRecyclerView;
        }
        #endregion Constructor

        #region Overrides
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!(holder is ObservationOverviewRecyclerViewHolder overviewHolder))
            {
                throw new ApplicationException($"viewholder is not of type '{typeof(ObservationOverviewRecyclerViewHolder).FullName}'");
            }

            var item = _overviewItems[position];
            overviewHolder.BindOverviewItem(item, _gridActivity, _properties, position, SelectedItemIndex);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Normal rows use the layout chosen by the grid activity, and the pinned row always
            // uses ObservationOverviewItemsValueView. Either layout must contain
            // llItemValuesContent.
            var resource = !_isPinnedRowRecyclerView ? _gridActivity.ValueViewLayout : Resource.Layout.ObservationOverviewItemsValueView;
            var itemView = LayoutInflater.From(parent.Context).Inflate(resource, parent, false);

            var valuesLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.llItemValuesContent);

            var valueViewHolders = new List<ObservationOverviewPropertyValueViewHolder>();

            // Cells are created once per row view and reused across binds; only their contents
            // change.
            for (var propertyIndex = 0; propertyIndex < _propertyCount; propertyIndex++)
            {
                var viewHolder = CreateValueViewAndViewHolder(valuesLinearLayout);
                valueViewHolders.Add(viewHolder);
            }            
            
            return new ObservationOverviewRecyclerViewHolder(itemView, valueViewHolders);
        }

        private ObservationOverviewPropertyValueViewHolder CreateValueViewAndViewHolder(ViewGroup parent)
        {
            // Each cell is a RelativeLayout of column width and full row height, added to the
            // row's linear layout.
            var parentLayout = new RelativeLayout(parent.Context);

            var linearLayoutParams = new LinearLayout.LayoutParams(_columnWidth, ViewGroup.LayoutParams.MatchParent);
            parentLayout.LayoutParameters = linearLayoutParams;

            parentLayout.SetBackgroundResource(Resource.Drawable.button_selector);
            
            parent.AddView(parentLayout);


            var valueTextView = new TextView(parent.Context);
            var valueTextViewLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            {
                LeftMargin = (int) DpConverter.DpToPixels(16),
                RightMargin = (int) DpConverter.DpToPixels(30)
            };
            
            valueTextView.Ellipsize = TextUtils.TruncateAt.End;
            valueTextView.Gravity = GravityFlags.CenterVertical;
            valueTextView.SetTextColor(Android.Graphics.Color.Black);
            // The pinned row keeps three lines even when the activity uses smaller rows.
            if (_gridActivity.SmallerRows && !_isPinnedRowRecyclerView)
            {
                valueTextView.SetMaxLines(2);
            }
            else
            {
                valueTextView.SetMaxLines(3);
            }
            valueTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
            // Auto-sizing shrinks the text from 16 sp down to 10 sp in 2 sp steps when it does not
            // fit.
            TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(valueTextView, 10, 16, 2, (int)Android.Util.ComplexUnitType.Sp);

            valueTextView.LayoutParameters = valueTextViewLayoutParams;

            parentLayout.AddView(valueTextView);

            
            // The photo marker is a 10 dp square, centred vertically at the right edge and 11 dp
            // in from it. The 30 dp right margin of the text keeps clear of it.
            var photoIndicatorSize = (int)DpConverter.DpToPixels(10);
            var photoIndicator = new ImageView(parent.Context);
            var photoIndicatorLayoutParams = new RelativeLayout.LayoutParams(photoIndicatorSize, photoIndicatorSize)
            {
                LeftMargin = photoIndicatorSize,
                RightMargin = (int)DpConverter.DpToPixels(11)
            };
            photoIndicatorLayoutParams.AddRule(LayoutRules.CenterVertical);
            photoIndicatorLayoutParams.AddRule(LayoutRules.AlignParentRight);
            photoIndicator.SetImageResource(Resource.Drawable.obsapi_photo_indicator);
            photoIndicator.LayoutParameters = photoIndicatorLayoutParams;
            parentLayout.AddView(photoIndicator);


            // The divider needs a generated id because the last-property line below is placed
            // LeftOf it.
            var valueLinearID = ViewIdGenerator.GenerateViewId();
            var valueLinearLayout = new LinearLayout(parent.Context) { Orientation = Orientation.Vertical };
            valueLinearLayout.Id = valueLinearID;
            // A 1 dp divider along the cell's right edge separates the columns.
            var valueLinearLinearLayoutParams = new RelativeLayout.LayoutParams((int)DpConverter.DpToPixels(1), ViewGroup.LayoutParams.MatchParent);
            valueLinearLinearLayoutParams.AddRule(LayoutRules.AlignParentRight);
            valueLinearLayout.SetBackgroundResource(Resource.Color.background_color_darker);
            valueLinearLayout.LayoutParameters = valueLinearLinearLayoutParams;

            parentLayout.AddView(valueLinearLayout);

            var lastItemPropsLinearLayout = new LinearLayout(parent.Context) { Orientation = Orientation.Vertical };
            // A 3 dp line sits just left of the divider and stays hidden until the value holder
            // marks the item's last property.
            var lastItemPropsLinearLayoutParams = new RelativeLayout.LayoutParams((int)DpConverter.DpToPixels(3), ViewGroup.LayoutParams.MatchParent);
            lastItemPropsLinearLayoutParams.AddRule(LayoutRules.LeftOf, valueLinearID);
            lastItemPropsLinearLayout.SetBackgroundResource(Resource.Color.background_color_darker);
            lastItemPropsLinearLayout.LayoutParameters = lastItemPropsLinearLayoutParams;
            lastItemPropsLinearLayout.Visibility = ViewStates.Gone;

            parentLayout.AddView(lastItemPropsLinearLayout);


            // The adapter listens to the cell, not the row, and the holder in Tag tells OnClick
            // which item and property were tapped.
            parentLayout.SetOnClickListener(this);

            var viewHolder = new ObservationOverviewPropertyValueViewHolder(valueTextView, photoIndicator, lastItemPropsLinearLayout, parentLayout);
            parentLayout.Tag = viewHolder;

            linearLayoutParams.Dispose();
            valueTextViewLayoutParams.Dispose();
            photoIndicatorLayoutParams.Dispose();
            valueLinearLayout.Dispose();
            lastItemPropsLinearLayoutParams.Dispose();

            return viewHolder;
        }

        public override int ItemCount
        {
            get
            {
                // A null list yields zero rows and an error log instead of an exception.
                if (_overviewItems == null)
                {
                    Log.Error(m => m("get_ItemCount - _overviewItems is null"));
                    return 0;
                }

                return _overviewItems.Count;
            }
        }
        #endregion Overrides

        #region IOnClick Impl
        public void OnClick(View view)
        {
            if (view.Tag is ObservationOverviewPropertyValueViewHolder viewHolder)
            {
                // Clicks reach the listener only for editable cells that carry both ids; cleared
                // cells have null ids and do nothing.
                if (viewHolder.AllowEdit && viewHolder.PropertyId != null && viewHolder.ItemId != null)
                {
                    _valueViewClickedListener?.OnValueViewClicked(viewHolder.PropertyId, viewHolder.ItemId, viewHolder.RowPosition);
                }
            }                 
        }
        #endregion IOnClick Impl

        #region Public methods

        /// <summary>
        /// Emptying the values makes their count differ from the row's cell count. As long as the
        /// row has at least one cell, the rebind then rebuilds the values through the grid
        /// activity.
        /// </summary>
        public void ClearItemAtIndex(int index)
        {
            if (index >= 0 && index < _overviewItems.Count)
            {
                _overviewItems[index].ObservationOverviewValues.Clear();
                NotifyItemChanged(index);
            }
        }

        public void SetOverviewItems(List<ObservationOverviewItem> overviewItems, bool notifyDataSetChanged = true)
        {
            // The reference is kept, not copied; with notifyDataSetChanged false, the caller must
            // notify.
            _overviewItems = overviewItems;

            if (notifyDataSetChanged)
            {
                NotifyDataSetChanged();
            }
        }

        public ObservationOverviewItem GetOverviewItem(int index)
        {
            // Out-of-range indexes return null.
            if (index >= 0 && index < _overviewItems.Count)
            {
                return _overviewItems[index];
            }

            return null;
        }

        public void SetValueViewClickedListener(IOnValueViewClickedListener listener)
        {
            _valueViewClickedListener = listener;
        }

	    public void ClearAllItems()
	    {
		    // This clears the list object the caller passed in, not a copy, and then redraws.
		    _overviewItems.Clear();
		    NotifyDataSetChanged();
	    }
	    #endregion
    }
}
