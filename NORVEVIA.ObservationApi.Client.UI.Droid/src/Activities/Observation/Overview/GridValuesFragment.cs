/*
 * Shows one page of an observation grid: a header row of property names, a scrolling list of value
 * rows, and an optional pinned row in a second list above a divider. The page's settings live in
 * the Arguments bundle, and data comes from the hosting BaseGridActivity, which this fragment asks
 * to load properties and values for it. SetProperties must run before the refresh, selection and
 * pinned-row methods, because it builds the header views and the main adapter they use. Two local
 * broadcast receivers, alive only between OnResume and OnPause, react to finished sorting and to
 * pinned-row reloads. Tapping a value opens a property dialog, guarded by _dialogOpened until
 * DialogClosed or ReopenDialog resets it.
 */
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.BaseGrid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using FFImageLoading.Work;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Overview
{
    public class GridValuesFragment : AndroidX.Fragment.App.Fragment, IObservationOverviewValuesView, IOnValueViewClickedListener
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Broadcast actions and extra keys are public so senders can build intents that match the
        /// filters registered in RegisterReceivers.
        /// </summary>
        public const string IntentOnSortingItemsFinished = "local_intent_OnSortingItemsFinished";
        public const string IntentExtraSelectedItemIndex = "local_intent_extra_SelectedItemIndex";

        public const string IntentReloadFixedRow = "local_intent_ReloadFixedRow";
        public const string IntentExtraReloadFixedRowPropertyId = "local_intent_ReloadFixedRow_PropertyId";

        private LinearLayout _headersContentView;
        private List<SheetPropertyView> _properties;
        private RecyclerViewNoAnimations _recyclerView;
        private LinearLayout _dividerPinnedRows;
        private RecyclerViewNoAnimations _pinnedRowsRecyclerView;
        private ObservationOverviewRecylcerAdapter _adapter;
        private LinearLayoutManager _rvLayoutManager;
        private ObservationOverviewPropertyDialogFragment _propertyDialogFragment;

        /// <summary>
        /// Set when a property dialog is shown and cleared by DialogClosed or ReopenDialog, so
        /// repeated taps cannot open a second dialog.
        /// </summary>
        private bool _dialogOpened = false;

        private List<TextView> _propertyNameViews;

        private OnSortingItemsFinishedReceiver _onSortingItemsFinishedReceiver;

        private ObservationOverviewRecylcerAdapter _pinnedRowsAdapter;
        private OnFixedRowRefreshReceiver _onFixedRowRefreshReceiver;

        /// <summary>
        /// These properties read the Arguments bundle filled by NewInstance, so the values are
        /// restored when Android recreates the fragment; ColumnWidth defaults to 0 when absent.
        /// </summary>
        public string UserId => Arguments.GetString(ParameterUserId);

        private string SheetId => Arguments.GetString(ParameterSheetId);

        private int PropertyCount => Arguments.GetInt(ParameterPropertyCount);

        private int Position => Arguments.GetInt(ParameterPosition);

        private int ColumWidth => Arguments.GetInt(ParameterColumnWidth, 0);

        public ObservationOverviewPropertyDialogFragment PropertyDialogFragment => _propertyDialogFragment;
        /// <summary>
        /// The setter writes back into Arguments, so property ids set through SetNewProperties also
        /// survive recreation.
        /// </summary>
        public string[] PropertyIds
        {
            get { return Arguments.GetStringArray(ParameterPropertyIds); }
            private set { Arguments.PutStringArray(ParameterPropertyIds, value); }
        }

        /// <summary>
        /// Null when the host is not a BaseGridActivity; the methods below dereference it without a
        /// check, so this fragment needs such a host.
        /// </summary>
        private BaseGridActivity GridActivity
        {
            get => Activity as BaseGridActivity;
        }

        public RecyclerView RecyclerView => _recyclerView;

        private const string ParameterPropertyIds = "PropertyIds";
        private const string ParameterUserId = "UserId";
        private const string ParameterSheetId = "SheetId";
        private const string ParameterPropertyCount = "PropertyCount";
        private const string ParameterPosition = "ViewPagerPosition";
        private const string ParameterColumnWidth = "ColumnWidth";
        public const string TagPropertyDialog = "PropertyDialog";


        /// <summary>
        /// Settings go into the Arguments bundle rather than a constructor, because Android
        /// recreates fragments through the empty constructor and only restores Arguments.
        /// </summary>
        public static GridValuesFragment NewInstance(string userId, string sheetId, int propertyCount, int columnWidth, int position, string[] propertyIds)
        {
            var bundle = new Bundle();

            bundle.PutString(ParameterUserId, userId);
            bundle.PutString(ParameterSheetId, sheetId);
            bundle.PutStringArray(ParameterPropertyIds, propertyIds);
            bundle.PutInt(ParameterPropertyCount, propertyCount);
            bundle.PutInt(ParameterPosition, position);
            bundle.PutInt(ParameterColumnWidth, columnWidth);

            return new GridValuesFragment
            {
                Arguments = bundle
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.ObservationOverviewValuesView, container, false);


            _headersContentView = view.FindViewById<LinearLayout>(Resource.Id.llHeadersContent);

            _recyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.recyclerView);
            _dividerPinnedRows = view.FindViewById<LinearLayout>(Resource.Id.llDividerPinnedRows);
            _pinnedRowsRecyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.recyclerViewPinnedRows);

            // Each RecyclerView needs its own layout manager; this one is kept for scrolling and
            // for finding the visible range.
            _rvLayoutManager = new LinearLayoutManager(Activity);
            _recyclerView.SetLayoutManager(_rvLayoutManager);

            _pinnedRowsRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Runs after OnCreateView, so the views exist and the host activity is attached before
            // loading starts.
            GridActivity.GetPropertiesAndValuesForObservationOverviewValuesView(this);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Receivers exist only while resumed, so a paused page ignores sort and pinned-row
            // broadcasts.
            RegisterReceivers();
        }

        public override void OnPause()
        {
            UnregisterReceivers();

            base.OnPause();
        }

        private void RegisterReceivers()
        {
            // Unregistering first keeps repeated calls from leaving duplicate receivers
            // registered.
            UnregisterReceivers();

            _onSortingItemsFinishedReceiver = new OnSortingItemsFinishedReceiver();
            _onSortingItemsFinishedReceiver.SortingItemsFinished += OnSortingItemsFinished;
            // LocalBroadcastManager delivers only intents sent within this app process.
            LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_onSortingItemsFinishedReceiver, new IntentFilter(IntentOnSortingItemsFinished));

            _onFixedRowRefreshReceiver = new OnFixedRowRefreshReceiver();
            _onFixedRowRefreshReceiver.OnRefreshFixedRow += OnRefreshFixedRow;
            LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_onFixedRowRefreshReceiver, new IntentFilter(IntentReloadFixedRow));
        }

        private void UnregisterReceivers()
        {
            if (_onSortingItemsFinishedReceiver != null)
            {
                LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_onSortingItemsFinishedReceiver);
                _onSortingItemsFinishedReceiver = null;
            }

            if (_onFixedRowRefreshReceiver != null)
            {
                LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_onFixedRowRefreshReceiver);
                _onFixedRowRefreshReceiver = null;
            }
        }

        /// <summary>
        /// Rebuilds the pinned row only when the changed property is shown on this page; with
        /// PropertyIds ["a","b"], a broadcast for "c" is ignored.
        /// </summary>
        private void OnRefreshFixedRow(string propertyId)
        {
            if (PropertyIds.Contains(propertyId))
            {
                InitializeFixedRowRecyclerView();
            }
        }

        public void SetNewProperties(string[] propertyIds)
        {
            // Stores the new ids before reloading, so the load sees the updated PropertyIds.
            PropertyIds = propertyIds;

            GridActivity.GetPropertiesAndValuesForObservationOverviewValuesView(this);
        }

        public void OnSortingItemsFinished(int selectedItemIndex)
        {
            // Values are refreshed before the selection moves, so the selected index refers to the
            // re-sorted rows.
            GridActivity.RefreshValuesForObservationOverviewValuesView(this);

            SetSelectedItem(selectedItemIndex);
        }

        /// <summary>
        /// Rebuilds headers and the main adapter from scratch on every call, discarding earlier
        /// header views and adapter.
        /// </summary>
        public void SetProperties(IEnumerable<SheetPropertyView> properties, List<ObservationOverviewItem> valuesForView)
        {
            _properties = properties.ToList();
            _propertyNameViews = new List<TextView>();
            _headersContentView.RemoveAllViews();

            // One LayoutParams instance with weight 1 and width 0 is shared by every header, so
            // all columns get equal width.
            var layoutParams = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.MatchParent)
            {
                Weight = 1.0f,
            };

            // Loops PropertyCount times, not over _properties: with PropertyCount 4 and three
            // properties, the fourth header is blank and has no Tag, keeping headers aligned with
            // value columns; properties beyond PropertyCount get no header.
            for (int i = 0; i < PropertyCount; i++)
            {
                SheetPropertyView property = null;
                if (i < _properties.Count)
                {
                    property = _properties[i];
                }

                var textView = new TextView(Activity)
                {
                    LayoutParameters = layoutParams
                };

                if (property != null)
                {
                    textView.Text = property.Name;

                    // Tag takes a Java object, so the id is wrapped in a Java string;
                    // RefreshValuesForView compares it to find the sorted column.
                    textView.Tag = new Java.Lang.String(property.PropertyId);
                }
                textView.SetTextColor(Color.Black);
                textView.Gravity = GravityFlags.CenterVertical;
                textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                textView.SetLines(2);
                textView.SetPadding((int)DpConverter.DpToPixels(16), 0, 0, 0);
                // Shrinks text uniformly between 10 and 16 sp in 2 sp steps to fit long names into
                // two lines.
                TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(textView, 10, 16, 2, (int)Android.Util.ComplexUnitType.Sp);


                _propertyNameViews.Add(textView);
                _headersContentView.AddView(textView);
            }

            // The last argument is false here and true for the pinned-row adapter, which separates
            // the main list from the pinned row.
            _adapter = new ObservationOverviewRecylcerAdapter(valuesForView, PropertyCount, ColumWidth, _properties, GridActivity, false);
            _adapter.SetValueViewClickedListener(this);

            _recyclerView.SetAdapter(_adapter);

            // Pinned state is read from the activity, so a row pinned before this page was built
            // still appears here.
            if (!string.IsNullOrEmpty(GridActivity.CurrentlyPinnedItemId))
            {
                OnRowPinned();
            }
            else
            {
                UnpinPinnedRow();
            }
        }

        /// <summary>
        /// Highlights the header whose Tag matches sortedPropertyId and clears all others; blank
        /// headers and a null sortedPropertyId leave every header transparent. Then hands the new
        /// rows to the existing adapter.
        /// </summary>
        public void RefreshValuesForView(List<ObservationOverviewItem> valuesForView, string sortedPropertyId)
        {
            foreach (var v in _propertyNameViews)
            {
                if (v.Tag != null && sortedPropertyId != null)
                {
                    // Java string Equals compares content, so a fresh wrapper of the same id
                    // matches the stored Tag.
                    if ((v.Tag as Java.Lang.String).Equals(new Java.Lang.String(sortedPropertyId)))
                        v.SetBackgroundColor(new Color(ContextCompat.GetColor(Context, Resource.Color.button_selected)));
                    else
                        v.SetBackgroundColor(Color.Transparent);
                }
                else
                    v.SetBackgroundColor(Color.Transparent);
            }

            _adapter.SetOverviewItems(valuesForView, true);
        }

        public void SetCorrectListViewPosition(int firstVisisbleItem, int scrollTop)
        {
            _rvLayoutManager.ScrollToPositionWithOffset(firstVisisbleItem, scrollTop);
        }
        public void OnValueViewClicked(string propertyId, string itemId, int rowPosition)
        {
            // The null check on RefinedListViewSheetItems is needed because the lookup depends on
            // the activity's current visible items; ids not in it are only logged.
            if (!_dialogOpened && GridActivity.RefinedListViewSheetItems != null)
            {
                var item = GridActivity.RefinedListViewSheetItems?.FirstOrDefault(i => i.Item.ItemId == itemId);
                if (item != null)
                {
                    var propertyValueGroupId = GridActivity.GetPropertyPropertyValueGroupId(propertyId);
                    _propertyDialogFragment = ObservationOverviewPropertyDialogFragment.NewInstance(UserId, SheetId, propertyId, itemId, propertyValueGroupId, rowPosition, item.Item.IsSubitem);

                    // _dialogOpened belongs to this fragment instance only, so the fragment
                    // manager is also checked for a dialog already shown under the shared tag
                    // before showing another.
                    var propertyDialogFragment = Activity.SupportFragmentManager.FindFragmentByTag(TagPropertyDialog);
                    if (propertyDialogFragment == null)
                    {
                        _dialogOpened = true;
                        _propertyDialogFragment.Show(Activity.SupportFragmentManager, TagPropertyDialog);

                        GCHelper.CollectOnNougat();
                    }
                }
                else
                {
                    Log.Info(m => m("Item with id {0} is not visible, not showing property dialog fragment", itemId));
                }
            }
        }

        /// <summary>
        /// Rebinds only rows on screen; with first visible 3 and last visible 7 the count is (7 +
        /// 1) - 3 = 5 rows starting at 3.
        /// </summary>
        public void RefreshVisisbleRecyclerViewItems()
        {
            if (_adapter != null)
            {
                var firstVisibleItemPosition = _rvLayoutManager.FindFirstVisibleItemPosition();
                var lastVisibleItemPosition = _rvLayoutManager.FindLastVisibleItemPosition();

                _adapter.NotifyItemRangeChanged(firstVisibleItemPosition, (lastVisibleItemPosition + 1) - firstVisibleItemPosition);
            }
        }

        public void RefreshItemAtIndex(int index)
        {
            // The cached row is cleared before the item is read, so the pinned-row check below
            // uses the adapter's current item at that index.
            _adapter.ClearItemAtIndex(index);

            var item = _adapter.GetOverviewItem(index);
            if (!string.IsNullOrEmpty(GridActivity.CurrentlyPinnedItemId))
            {
                if (item?.ItemId == GridActivity.CurrentlyPinnedItemId)
                {
                    // Updating the pinned row requires a new generation of values, therefore the whole method is invoked again
                    OnRowPinned();
                }
            }
        }

        /// <summary>
        /// Only hides the pinned list and divider; the pinned adapter is left in place until
        /// OnRowPinned builds a new one.
        /// </summary>
        public void UnpinPinnedRow()
        {
            _pinnedRowsRecyclerView.Visibility = ViewStates.Gone;
            _dividerPinnedRows.Visibility = ViewStates.Gone;
        }

        public void OnRowPinned()
        {
            _pinnedRowsRecyclerView.Visibility = ViewStates.Visible;
            _dividerPinnedRows.Visibility = ViewStates.Visible;

            InitializeFixedRowRecyclerView();
        }

        /// <summary>
        /// Builds a list of zero or one item from the activity's pinned row and a fresh adapter
        /// each time. It uses _properties, so SetProperties must have run first.
        /// </summary>
        private void InitializeFixedRowRecyclerView()
        {
            var pinnedRowItems = new List<ObservationOverviewItem>();
            var pinnedRowItem = GridActivity.GetPinnedRowOverviewItem();
            if (pinnedRowItem != null)
            {
                pinnedRowItems.Add(pinnedRowItem);
            }

            _pinnedRowsAdapter = new ObservationOverviewRecylcerAdapter(pinnedRowItems, PropertyCount, ColumWidth, _properties, GridActivity, true);
            // Clicks on the pinned row go to the activity, not to this fragment, so they don't
            // pass through the dialog guard in OnValueViewClicked.
            _pinnedRowsAdapter.SetValueViewClickedListener(GridActivity);
            _pinnedRowsRecyclerView.SetAdapter(_pinnedRowsAdapter);
        }

        /// <summary>
        /// Called when the dialog closes, so the next tap can open a dialog again.
        /// </summary>
        public void DialogClosed()
        {
            _dialogOpened = false;
            _propertyDialogFragment = null;
        }

        /// <summary>
        /// Does nothing without an adapter or when the index is unchanged; otherwise both old and
        /// new positions are notified so the old highlight is removed and the new one drawn.
        /// </summary>
        public void SetSelectedItem(int itemIndex)
        {
            if (_adapter != null)
            {
                var currentlySelectedIndex = _adapter.SelectedItemIndex;
                if (itemIndex != currentlySelectedIndex)
                {
                    _adapter.SelectedItemIndex = itemIndex;
                    _adapter.NotifyItemChanged(currentlySelectedIndex);
                    _adapter.NotifyItemChanged(itemIndex);
                }
            }
        }

        /// <summary>
        /// Detaches the click listener and clears the adapter's items before dropping it. Receivers
        /// are normally already unregistered and nulled by OnPause, so the unsubscribes below only
        /// act if that did not happen.
        /// </summary>
        public override void OnDestroy()
        {
            if (_adapter != null)
            {
                _adapter.SetValueViewClickedListener(null);
                _adapter.ClearAllItems();

                _adapter = null;
            }

            if (_onSortingItemsFinishedReceiver != null)
            {
                _onSortingItemsFinishedReceiver.SortingItemsFinished -= OnSortingItemsFinished;
            }

            if (_onFixedRowRefreshReceiver != null)
            {
                _onFixedRowRefreshReceiver.OnRefreshFixedRow -= OnRefreshFixedRow;
            }

            base.OnDestroy();
        }
        /// <summary>
        /// Raises SortingItemsFinished with the selected index from the intent, using 0 when the
        /// extra is missing; the extra is read only when there is a subscriber.
        /// </summary>
        private class OnSortingItemsFinishedReceiver : BroadcastReceiver
        {
            public delegate void OnSortingItemsFinishedDelegate(int selectedItemIndex);

            public event OnSortingItemsFinishedDelegate SortingItemsFinished;

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == IntentOnSortingItemsFinished)
                {
                    if (SortingItemsFinished != null)
                    {
                        var selectedItemIndex = intent.GetIntExtra(IntentExtraSelectedItemIndex, 0);
                        SortingItemsFinished(selectedItemIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Raises OnRefreshFixedRow only for a non-empty property id; intents without one are
        /// ignored.
        /// </summary>
        private class OnFixedRowRefreshReceiver : BroadcastReceiver
        {
            public delegate void OnRefreshFixedRowDelegate(string propertyId);

            public event OnRefreshFixedRowDelegate OnRefreshFixedRow;

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == IntentReloadFixedRow)
                {
                    var propertyId = intent.GetStringExtra(IntentExtraReloadFixedRowPropertyId);
                    if (!string.IsNullOrEmpty(propertyId))
                    {
                        OnRefreshFixedRow?.Invoke(propertyId);
                    }
                }
            }
        }
        /// <summary>
        /// Clears the guard and replays the click with the stored property, item and row position.
        /// This builds a new dialog instance, and OnValueViewClicked still refuses to show it while
        /// a dialog with the tag exists.
        /// </summary>
        public void ReopenDialog()
        {
            if (_propertyDialogFragment != null)
            {
                _dialogOpened = false;
                OnValueViewClicked(_propertyDialogFragment.PropertyId, _propertyDialogFragment.ItemId, _propertyDialogFragment.ItemRowPosition);
            }
        }
    }
}
