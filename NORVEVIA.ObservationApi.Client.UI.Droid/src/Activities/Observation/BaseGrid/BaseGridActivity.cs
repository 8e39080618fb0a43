using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Overview;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.BaseGrid
{
    /// <summary>
    /// Common screen of the grid overview and the context information: the item column on the
    /// left, the property values as pages of GridValuesFragment on the right, the item navigation
    /// bar, the search bar and the footer views. The subclass creates its presenters in
    /// InitializeDuringOnCreate and answers the grid's data requests; the footer is wired by the
    /// subclasses themselves, the base only holds its views in the layout.
    /// Abstract and therefore without [Activity]: only the subclasses are started.
    /// </summary>
    public abstract class BaseGridActivity : AppCompatActivity, IOnValueViewClickedListener, IBluetoothDeviceActivity
    {
        /// <summary>
        /// Same extra name as ObservationActivity.ParameterSheetId, so the sheet id is passed on
        /// under one name.
        /// </summary>
        public const string ParameterSheetId = "SheetId";

        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Delay before the visible rows are read, so the item list has laid out its rows after a
        /// scroll or a new list.
        /// </summary>
        private const int LoadPropertyValuesDelayMillis = 100;

        protected int _selectedItemIndex;
        protected EditText _searchBox;
        protected RecyclerView _recyclerView;
        protected LinearLayoutManager _recylerViewLayoutManager;
        protected ObservationItemNavigationView _itemNavigationView;
        protected ImageButton _btnFilter;
        protected ImageButton _btnSelectProperties;
        protected RecyclerView _fixedItemsRecyclerView;
        protected View _dividerFixedItems;
        protected BluetoothDeviceServiceConnection _bluetoothServiceConnection;

        private Toolbar _toolbar;
        private Button _btnFind;
        private ImageButton _btnRefine;
        private ViewPager _viewPager;
        private GridPagerAdapter _gridPagerAdapter;
        private ItemsScrollListener _itemsScrollListener;

        #region Members the subclasses provide

        /// <summary>
        /// Called by OnCreate after the content view is set and before any view is looked up, so
        /// the presenters exist when OnCreate returns to the subclass.
        /// </summary>
        protected abstract void InitializeDuringOnCreate();

        public abstract IObservationPresenterBase ObservationPresenterBase { get; }

        /// <summary>
        /// Index of the selected row in the item list; -1 when no row is selected.
        /// </summary>
        public abstract int SelectedItemIndex { get; }

        /// <summary>
        /// Minimum width of a value column in dp; decides how many columns share one page.
        /// </summary>
        protected abstract int MinPropertyViewWidth { get; }

        /// <summary>
        /// The columns of the grid, in order, over all pages.
        /// </summary>
        protected abstract string[] PropertyIds { get; }

        /// <summary>
        /// Rows whose cells open the property dialog; null when cells of the grid cannot be
        /// edited this way.
        /// </summary>
        public abstract List<ListViewSheetItem> RefinedListViewSheetItems { get; }

        public abstract string CurrentlyPinnedItemId { get; }

        /// <summary>
        /// Layout of one grid row; it must contain llItemValuesContent.
        /// </summary>
        public abstract int ValueViewLayout { get; }

        public abstract bool SmallerRows { get; }

        public abstract void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);

        public abstract void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);

        public abstract ObservationOverviewItem GetPinnedRowOverviewItem();

        public abstract string GetPropertyPropertyValueGroupId(string propertyId);

        internal abstract ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item);

        protected abstract void SetSelectedItemIndexInItemsList(int itemIndex);

        protected abstract void LoadPropertyValuesForVisibleItems();

        public abstract void ConnectCurrentDevice();

        public abstract void OnValueViewClicked(string propertyId, string sheetItemId, int rowPosition);

        /// <summary>
        /// Searches for the text in the search box. Screens without search (the context
        /// information hides the search bar) leave it empty.
        /// </summary>
        protected virtual void FindNext()
        {
        }

        protected virtual void BtnFindOnClick(object sender, EventArgs eventArgs)
        {
            FindNext();
        }

        /// <summary>
        /// The refine buttons sit in the search bar; screens that hide it do nothing here.
        /// </summary>
        protected virtual void BtnSelectPropertiesOnClick(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void BtnRefineOnClick(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void BtnFilterOnClick(object sender, EventArgs eventArgs)
        {
        }

        #endregion

        #region Properties

        public string UserId { get { return AppParams.GetUserId(ApplicationContext); } }

        /// <summary>
        /// Read from the launching intent; null when the caller passed no sheet id.
        /// </summary>
        public string SheetId { get { return Intent.GetStringExtra(ParameterSheetId); } }

        /// <summary>
        /// The page of the grid shown now; null before the pages exist or while the current page
        /// is being rebuilt.
        /// </summary>
        public GridValuesFragment CurrentViewPagerFragment
        {
            get
            {
                if (_gridPagerAdapter == null)
                {
                    return null;
                }
                return _gridPagerAdapter.GetRegisteredFragment(_viewPager.CurrentItem);
            }
        }

        public bool IsConnected { get { return IsBoundToBluetoothService && BluetoothDeviceServiceBinder.GetBluetoothDeviceService().IsConnected; } }
        public bool IsConnecting { get { return IsBoundToBluetoothService && BluetoothDeviceServiceBinder.GetBluetoothDeviceService().IsConnecting; } }
        public ObservationBluetoothDevice ConnectedDevice
        {
            get
            {
                if (!IsBoundToBluetoothService)
                    return null;
                return BluetoothDeviceServiceBinder.GetBluetoothDeviceService().ConnectedDevice;
            }
        }
        public BluetoothDeviceService.BluetoothDeviceServiceBinder BluetoothDeviceServiceBinder { get; set; }

        public bool IsBoundToBluetoothService { get; set; }

        /// <summary>
        /// Width the pages of the grid fill. Before the first layout pass the pager has no width
        /// yet; the screen width less the item column (a quarter of the row in
        /// BaseGridActivityView) is used then.
        /// </summary>
        private int GridWidth
        {
            get
            {
                if (_viewPager.Width > 0)
                {
                    return _viewPager.Width;
                }

                var size = new Point();
                WindowManager.DefaultDisplay.GetSize(size);
                return size.X * 3 / 4;
            }
        }

        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Init Essentials
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            SetContentView(Resource.Layout.BaseGridActivityView);

            InitializeDuringOnCreate();

            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // The navigation buttons only work where the subclass can move between items; the
            // context information enables them, the overview only shows the selected item.
            _itemNavigationView = FindViewById<ObservationItemNavigationView>(Resource.Id.navigationView);
            _itemNavigationView.SetNavigationEnabled(false);

            _searchBox = FindViewById<EditText>(Resource.Id.etxtSearchBox);
            _searchBox.EditorAction += SearchBoxOnEditorAction;
            _btnFind = FindViewById<Button>(Resource.Id.btnFind);
            _btnFind.Click += BtnFindOnClick;
            _btnRefine = FindViewById<ImageButton>(Resource.Id.btnRefine);
            _btnRefine.Click += BtnRefineOnClick;
            _btnFilter = FindViewById<ImageButton>(Resource.Id.btnFilter);
            _btnFilter.Click += BtnFilterOnClick;
            _btnSelectProperties = FindViewById<ImageButton>(Resource.Id.btnSelectProperties);
            _btnSelectProperties.Click += BtnSelectPropertiesOnClick;

            _fixedItemsRecyclerView = FindViewById<RecyclerView>(Resource.Id.rvFixedItems);
            _fixedItemsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _dividerFixedItems = FindViewById<View>(Resource.Id.llDividerFixedItems);

            // The item column leads: the grid pages follow its scroll position, and the values
            // of the rows it shows are loaded once it stops.
            _recyclerView = FindViewById<RecyclerView>(Resource.Id.rvGridItems);
            _recylerViewLayoutManager = new LinearLayoutManager(this);
            _recyclerView.SetLayoutManager(_recylerViewLayoutManager);
            _itemsScrollListener = new ItemsScrollListener(this);
            _recyclerView.AddOnScrollListener(_itemsScrollListener);

            _viewPager = FindViewById<ViewPager>(Resource.Id.gridViewPager);
            _viewPager.PageSelected += ViewPagerOnPageSelected;

            BindBluetoothService();
        }

        /// <summary>
        /// The pages are built once the subclass has resumed its presenter, which decides the
        /// columns; hence posted. The overview usually builds them earlier, in
        /// AfterSetItemsFinished, and then nothing is left to do here.
        /// </summary>
        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();

            _viewPager.Post(() =>
            {
                if (_gridPagerAdapter == null && !IsFinishing)
                {
                    RefreshGrid();
                }
            });
        }

        protected override void OnDestroy()
        {
            Log.Debug(m => m("OnDestroy"));

            _searchBox.EditorAction -= SearchBoxOnEditorAction;
            _btnFind.Click -= BtnFindOnClick;
            _btnRefine.Click -= BtnRefineOnClick;
            _btnFilter.Click -= BtnFilterOnClick;
            _btnSelectProperties.Click -= BtnSelectPropertiesOnClick;
            _viewPager.PageSelected -= ViewPagerOnPageSelected;
            _recyclerView.RemoveOnScrollListener(_itemsScrollListener);

            // The service is only unbound if binding succeeded; DisconnectDevice may have unbound
            // it already.
            if (IsBoundToBluetoothService)
            {
                UnbindService(_bluetoothServiceConnection);
                IsBoundToBluetoothService = false;
            }

            base.OnDestroy();
        }

        #region Grid

        /// <summary>
        /// Builds the pages anew from PropertyIds: as many columns per page as fit the grid width
        /// at MinPropertyViewWidth (at least one, at most all). A new adapter drops the old pages,
        /// so pinned row and selection are taken up again by the new ones.
        /// </summary>
        protected void RefreshGrid()
        {
            var propertyIds = PropertyIds ?? new string[0];
            var gridWidth = GridWidth;

            var propertiesPerPage = propertyIds.Length;
            if (MinPropertyViewWidth > 0)
            {
                propertiesPerPage = (int)(gridWidth / DpConverter.DpToPixels(MinPropertyViewWidth));
            }
            propertiesPerPage = Math.Max(1, Math.Min(propertiesPerPage, propertyIds.Length));

            var columnWidth = gridWidth / propertiesPerPage;

            Log.Debug(m => m("RefreshGrid - {0} properties, {1} per page, column width {2}", propertyIds.Length, propertiesPerPage, columnWidth));

            _gridPagerAdapter = new GridPagerAdapter(SupportFragmentManager, this, propertyIds, propertiesPerPage, columnWidth);
            _viewPager.Adapter = _gridPagerAdapter;
        }

        /// <summary>
        /// Called by the overview once its item list is set. The first time the pages are built;
        /// later the existing pages reload their values, so an open property dialog keeps its
        /// page.
        /// </summary>
        protected void AfterSetItemsFinished(int selectedItemIndex)
        {
            if (_gridPagerAdapter == null)
            {
                RefreshGrid();
            }
            else
            {
                SendSortingItemsFinishedBroadcast(selectedItemIndex);
            }

            // The navigation bar reads the selected item, which exists only for a selected row.
            if (selectedItemIndex >= 0)
            {
                _itemNavigationView.SelectedItemChanged();
            }

            ScrollToSelectedItem();
            LoadPropertyValuesForVisibleItemsDelayed();
        }

        /// <summary>
        /// Every page reloads its values and moves its selection to selectedItemIndex (see
        /// GridValuesFragment.OnSortingItemsFinished).
        /// </summary>
        protected void SendSortingItemsFinishedBroadcast(int selectedItemIndex)
        {
            var intent = new Intent(GridValuesFragment.IntentOnSortingItemsFinished);
            intent.PutExtra(GridValuesFragment.IntentExtraSelectedItemIndex, selectedItemIndex);
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }

        /// <summary>
        /// Fetches the values of every existing page again, e.g. after rows were inserted or
        /// removed.
        /// </summary>
        protected void RefreshAllValueViews()
        {
            foreach (var fragment in GetGridPages())
            {
                RefreshValuesForObservationOverviewValuesView(fragment);
            }
        }

        /// <summary>
        /// Used by the context information after a page got its values: the navigation bar and the
        /// highlighted row follow the selected item.
        /// </summary>
        protected void ChangeSelectedItem()
        {
            _itemNavigationView.SelectedItemChanged();

            foreach (var fragment in GetGridPages())
            {
                fragment.SetSelectedItem(SelectedItemIndex);
            }
        }

        protected void LoadPropertyValuesForVisibleItemsDelayed()
        {
            new Handler().PostDelayed(() =>
            {
                if (!IsFinishing)
                {
                    LoadPropertyValuesForVisibleItems();
                }
            }, LoadPropertyValuesDelayMillis);
        }

        protected void ScrollToTop()
        {
            _recyclerView.ScrollToPosition(0);
        }

        protected void ScrollToSelectedItem()
        {
            if (SelectedItemIndex >= 0)
            {
                _recyclerView.ScrollToPosition(SelectedItemIndex);
            }
        }

        protected void ToggleNavigationViewVisibility()
        {
            _itemNavigationView.Visibility = _itemNavigationView.Visibility == ViewStates.Visible
                ? ViewStates.Gone
                : ViewStates.Visible;
        }

        /// <summary>
        /// Pages whose views exist; pages being built or already dropped are left out.
        /// </summary>
        private IEnumerable<GridValuesFragment> GetGridPages()
        {
            if (_gridPagerAdapter == null)
            {
                return Enumerable.Empty<GridValuesFragment>();
            }
            return _gridPagerAdapter.GetRegisteredFragments().Where(f => f.RecyclerView != null).ToList();
        }

        /// <summary>
        /// Brings a page to the scroll position of the item column and to the selected row, so
        /// its rows line up with the items beside them.
        /// </summary>
        private void SyncGridPageWithItems(GridValuesFragment fragment)
        {
            var firstVisibleItemPosition = _recylerViewLayoutManager.FindFirstVisibleItemPosition();
            if (firstVisibleItemPosition >= 0)
            {
                var firstVisibleItemTop = _recylerViewLayoutManager.FindViewByPosition(firstVisibleItemPosition)?.Top ?? 0;
                fragment.SetCorrectListViewPosition(firstVisibleItemPosition, firstVisibleItemTop);
            }

            fragment.SetSelectedItem(SelectedItemIndex);
        }

        private void SyncGridPagesWithItems()
        {
            foreach (var fragment in GetGridPages())
            {
                SyncGridPageWithItems(fragment);
            }
        }

        private void ViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            var fragment = CurrentViewPagerFragment;
            if (fragment?.RecyclerView != null)
            {
                SyncGridPageWithItems(fragment);
            }
        }

        private void SearchBoxOnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            FindNext();
        }

        #endregion

        #region IObservationOverviewView (shared part)

        /// <summary>
        /// Reported from the loader's background task once values of a row range are cached; the
        /// visible rows are drawn again and read their values from the cache.
        /// </summary>
        public void ItemsLoaded(int firstVisibleItemStart, int lastVisisbleItemStart, List<int> itemIndexes)
        {
            RunOnUiThread(() =>
            {
                foreach (var fragment in GetGridPages())
                {
                    fragment.RefreshVisisbleRecyclerViewItems();
                }
            });
        }

        /// <summary>
        /// The pinned item is shown above the item column and, through GetPinnedRowOverviewItem,
        /// above the rows of every page. The menu is rebuilt for the pin/unpin entry.
        /// </summary>
        public void OnRowPinned(ListViewSheetItem item)
        {
            var pinnedItems = new List<ListViewSheetItem> { item };
            _fixedItemsRecyclerView.SetAdapter(new ListViewSheetItemRecyclerViewAdapter(pinnedItems, ObservationPresenterBase, this, true));
            _fixedItemsRecyclerView.Visibility = ViewStates.Visible;
            _dividerFixedItems.Visibility = ViewStates.Visible;

            foreach (var fragment in GetGridPages())
            {
                fragment.OnRowPinned();
            }

            InvalidateOptionsMenu();
        }

        public void UnpinPinnedRow()
        {
            _fixedItemsRecyclerView.Visibility = ViewStates.Gone;
            _dividerFixedItems.Visibility = ViewStates.Gone;

            foreach (var fragment in GetGridPages())
            {
                fragment.UnpinPinnedRow();
            }

            InvalidateOptionsMenu();
        }

        /// <summary>
        /// The refined columns changed, so the pages are built again with the new columns.
        /// </summary>
        public void OnSelectedPropertiesHaveChanged()
        {
            RefreshGrid();
        }

        #endregion

        #region Bluetooth

        /// <summary>
        /// The presenter reports the changed connection; the menu is rebuilt so its device items
        /// show it.
        /// </summary>
        public void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            InvalidateOptionsMenu();
        }

        public void OnBluetoothDeviceDisconnected()
        {
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Binding is asynchronous. The connection object sets IsBoundToBluetoothService and the
        /// binder, and until then the Bluetooth properties report not connected and null. Does
        /// nothing while bound.
        /// </summary>
        protected void BindBluetoothService()
        {
            if (!IsBoundToBluetoothService)
            {
                var intent = new Intent(this, typeof(BluetoothDeviceService));
                _bluetoothServiceConnection = new BluetoothDeviceServiceConnection(this);
                BindService(intent, _bluetoothServiceConnection, Bind.AutoCreate);
            }
        }

        #endregion

        /// <summary>
        /// Reads the item column's scroll: the pages follow every move, and the values of the
        /// visible rows are loaded when scrolling stops.
        /// </summary>
        private class ItemsScrollListener : RecyclerView.OnScrollListener
        {
            private readonly BaseGridActivity _activity;

            public ItemsScrollListener(BaseGridActivity activity)
            {
                _activity = activity;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);
                _activity.SyncGridPagesWithItems();
            }

            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                base.OnScrollStateChanged(recyclerView, newState);
                if (newState == RecyclerView.ScrollStateIdle)
                {
                    _activity.LoadPropertyValuesForVisibleItems();
                }
            }
        }

        /// <summary>
        /// One GridValuesFragment per page, each with up to propertiesPerPage columns. Every page
        /// gets propertiesPerPage as its column count, so the last, shorter page keeps the column
        /// width of the others.
        /// </summary>
        private class GridPagerAdapter : FragmentStatePagerAdapter
        {
            private readonly BaseGridActivity _activity;
            private readonly string[] _propertyIds;
            private readonly int _propertiesPerPage;
            private readonly int _columnWidth;

            /// <summary>
            /// Weak references let the fragment manager free dropped pages; lookups then give null.
            /// </summary>
            private readonly Dictionary<int, WeakReference<GridValuesFragment>> _registeredFragments;

            public GridPagerAdapter(FragmentManager fm, BaseGridActivity activity, string[] propertyIds, int propertiesPerPage, int columnWidth) : base(fm)
            {
                _activity = activity;
                _propertyIds = propertyIds;
                _propertiesPerPage = propertiesPerPage;
                _columnWidth = columnWidth;
                _registeredFragments = new Dictionary<int, WeakReference<GridValuesFragment>>();
            }

            /// <summary>
            /// A partly filled last page counts as a page: 10 properties at 4 per page give 3.
            /// </summary>
            public override int Count
            {
                get { return (int)Math.Ceiling((double)_propertyIds.Length / _propertiesPerPage); }
            }

            public override Fragment GetItem(int position)
            {
                var pagePropertyIds = _propertyIds
                    .Skip(position * _propertiesPerPage)
                    .Take(_propertiesPerPage)
                    .ToArray();

                return GridValuesFragment.NewInstance(_activity.UserId, _activity.SheetId, _propertiesPerPage, _columnWidth, position, pagePropertyIds);
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var fragment = (GridValuesFragment)base.InstantiateItem(container, position);
                _registeredFragments[position] = new WeakReference<GridValuesFragment>(fragment);
                return fragment;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                _registeredFragments.Remove(position);
                base.DestroyItem(container, position, objectValue);
            }

            /// <summary>
            /// New pages got their rows while the update was committed; they are brought to the
            /// item column's position and selection here.
            /// </summary>
            public override void FinishUpdate(ViewGroup container)
            {
                base.FinishUpdate(container);
                _activity.SyncGridPagesWithItems();
            }

            public GridValuesFragment GetRegisteredFragment(int position)
            {
                if (_registeredFragments.TryGetValue(position, out var fragmentReference) &&
                    fragmentReference != null && fragmentReference.TryGetTarget(out var fragment))
                {
                    return fragment;
                }
                return null;
            }

            public IEnumerable<GridValuesFragment> GetRegisteredFragments()
            {
                return _registeredFragments.Keys.ToList()
                    .Select(GetRegisteredFragment)
                    .Where(f => f != null);
            }
        }
    }
}
