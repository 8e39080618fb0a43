/*
 * Runs the Android screen for recording observations on a sheet. It shows a two-page tab pager
 * (item list and properties) inside a left sliding drawer, a details fragment in the content
 * frame, and an item-info footer, and it takes input from a bound Bluetooth device service and
 * from barcode broadcast intents. OnCreate builds the views and the observation and footer
 * presenters from the default context, binds the Bluetooth service and then hands itself to both
 * presenters. OnResumeFragments re-registers the broadcast receivers, replays dialogs that were
 * deferred while state was saved, and can navigate once to an item named in the launching intent.
 * Most view-interface methods forward either to the presenter or to whichever fragment is
 * currently registered, and results of launched activities return through OnActivityResult, keyed
 * by request code.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using ReactiveUI;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ContextInformation;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Overview;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview;
using NORVEVIA.ObservationApi.Client.UI.Droid.BroadcastReceivers;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using NORVEVIA.ObservationApi.Client.UI.Droid.Services;
using Google.Android.Material.Snackbar;
using Google.Android.Material.Tabs;
using static NORVEVIA.ObservationApi.Client.Core.ObservationSheetItemsLoader.ListViewSheetItemActionResult;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation {

    /// <summary>
    /// Because these configuration changes are declared as handled, Android calls
    /// OnConfigurationChanged instead of recreating the activity on rotation or keyboard changes,
    /// so fields, presenters and registered fragments survive them; SingleTask keeps a single
    /// instance in its task.
    /// </summary>
    [Activity(Label = "Observations", ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/ObsApi", LaunchMode = LaunchMode.SingleTask)]
    public class ObservationActivity : AppCompatActivity,
        IHasPictureUtility,
        IObservationView,
        IRefinableView,
        IHasItemContextMenuView,
        IDynamicListViewSheetItemView,
        IHasSubitemContextMenuView,
        IHasBluetoothDeviceSelectorOptionView,
        IItemSelectionDialogDismissListener,
        IBluetoothDeviceActivity,
        IHasObservationPresenter,
        IItemInfoFooterView,
        ObservationItemNavigationView.IDelegate
    {
        /// <summary>
        /// Intent extra keys. NewInstance sets only the sheet id and the first-sheet flag, so a
        /// caller that wants OnResumeFragments to jump to an item must also put ItemId and
        /// ShouldNavigateToItem on the intent.
        /// </summary>
        public const string ParameterItemId = "ItemId";
        public const string ParameterSheetId = "SheetId";
        public const string ParameterIsFirstSheet = "IsFirstSheet";
        public const string ParameterShouldNavigateToItem = "ShouldNavigateToItem";
        /// <summary>
        /// DrawerLayout's open, close and query calls take the gravity as an int, so the flag is
        /// stored already cast.
        /// </summary>
        public const int DrawerGravityLeft = (int)GravityFlags.Left;

        /// <summary>
        /// Request codes that OnActivityResult dispatches on; they must all differ from each other
        /// and from BluetoothHelper.RequestEnableBluetooth, or one launched activity's result would
        /// be handled by another activity's branch.
        /// </summary>
        public const int RequestCodeOverview = 1865;
        public const int RequestCodeFullscreenPhoto = 2022;
        private const int RequestCodeRefine = 7334;
        private const int RequestCodeAddItem = 2334;
        private const int RequestCodeAddSubItem = 2337;
        private const int RequestCodeItemInfoFooterSettings = 5589;
        private const int RequestCodeContextInformationView = 2459;
        private const int RequestCodeEditSheet = 1400;
        private const int RequestCodeTakePicture = 43981;
        private const int RequestCodeChoosePicture = 44476;

        /// <summary>
        /// Tags under which dialog fragments are registered with the support fragment manager.
        /// </summary>
        private const string TagRefineDialog = "TagObservationViewRefineDialog";
        private const string TagAddItemsDialog = "TagObservationViewAddItemsDialog";
        private const string TagAddSubitemsDialog = "TagObservationViewAddSubitemsDialog";
        private const string TagBluetoothDeviceSelectorDialog = "TagBluetoothDeviceSelectorDialog";
        private const string TagItemSelectionDialog = "TagItemSelectionDialog";

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private TabViewPagerAdapter _adapter;
        private ViewPager _viewPager;
        private TabLayout _tabLayoutItemsProperties; // contains manually created TextViews which need to be updated
        private DrawerLayout _drawerLayout;
        private ObservationDrawerToggle _drawerToggle;
        private RelativeLayout _leftDrawer;
        private CoordinatorLayout _parentCoordinatorLayout;
        /// <summary>
        /// A DialogFragment cannot be shown after the activity's state has been saved, because
        /// Android throws on such a fragment transaction. These fields hold a requested dialog and
        /// its arguments until OnResumeFragments replays it.
        /// </summary>
        private bool _pendingBluetoothDeviceSelectorDialog;
        private List<ListViewSheetItem> _pendingItemSelectionDialogItems;
        private string _pendingItemSelectionDialogBarcode;
        private bool _pendingItemSelectionDialog;
        /// <summary>
        /// Blocks a second item-selection dialog from being stacked on the first. Set when the
        /// dialog is shown and cleared only by OnItemSelectionDialogDismissed.
        /// </summary>
        private bool _itemSelectionDialogIsActive;
        /// <summary>
        /// Exists only while the activity is resumed: it is created in OnResumeFragments and is
        /// unregistered and nulled in OnPause.
        /// </summary>
        private BarcodeIntentReceiver _barcodeIntentReceiver;
        private IPictureUtility _pictureUtility;
        private ObservationItemNavigationView _navigationView;
        private Toolbar _toolbar;
        /// <summary>
        /// True from OnPause until the next OnResumeFragments. While it is set, dialog requests are
        /// queued instead of shown.
        /// </summary>
        private bool _isStateAlreadySaved;
        private TextView _pagingTextView;
        /// <summary>
        /// Created in OnCreate. The public accessors throw instead of returning null.
        /// </summary>
        private IObservationPresenter _presenter;
        /// <summary>
        /// Replaced on each bind. The bound flag and binder are not assigned in this class; they
        /// arrive through the public setters, and every Bluetooth query checks the flag before
        /// touching the binder.
        /// </summary>
        private BluetoothDeviceServiceConnection _bluetoothServiceConnection;
        /// <summary>
        /// Local receiver for the device service's broadcasts. It is registered on resume and
        /// removed on pause, so events that arrive while paused are not delivered here.
        /// </summary>
        private BluetoothDeviceServiceBroadcastReceiver _bluetoothDeviceReceiver;
        private ItemInfoFooterHelper _itemInfoFooterHelper;
        private ImageButton _footerSettingsButton;
        private RelativeLayout _footer;
        /// <summary>
        /// Makes the navigate-to-item step in OnResumeFragments run on the first resume only, even
        /// though the intent extra stays set.
        /// </summary>
        private bool _firstTimeShouldNavigate = true;

        /// <summary>
        /// Supplies the two tab pages and keeps a map from position to the live fragment, because
        /// FragmentStatePagerAdapter may create, restore or destroy page fragments on its own and
        /// the activity needs the current instance.
        /// </summary>
        private class TabViewPagerAdapter : FragmentStatePagerAdapter
        {
            /// <summary>
            /// Weak references let the map hold fragments without keeping them alive after the
            /// pager or the fragment manager releases them.
            /// </summary>
            private Dictionary<int, WeakReference<Fragment>> _registeredFragments;

            private Translator Translator
            {
                get
                {
                    // Looked up on every access rather than cached, so titles use whatever default
                    // context exists when they are requested.
                    return ObservationApiContextManager.Instance.GetDefaultContext()?.Translator;
                }
            }

            public TabViewPagerAdapter(FragmentManager fm) : base(fm)
            {
                _registeredFragments = new Dictionary<int, WeakReference<Fragment>>();
            }

            public override int Count
            {
                // Position 0 is the items page and position 1 is the properties page; the tab
                // click handlers and GetRegisteredFragment(0) rely on this order.
                get { return 2; }
            }

            public override Fragment GetItem(int position)
            {
                if (position == 0)
                {
                    return new ObservationItemsFragment();
                }
                else
                {
                    return new ObservationPropertiesFragment();
                }
            }

            /// <summary>
            /// The base call either returns a fragment restored by the fragment manager or creates
            /// one through GetItem, so registering here covers both cases. Dictionary.Add throws if
            /// the position is already present, which means DestroyItem must have removed a
            /// position before the pager instantiates it again.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var fragment = (Fragment) base.InstantiateItem(container, position);
                _registeredFragments.Add(position, new WeakReference<Fragment>(fragment));
                return fragment;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                // Removed before the base call so that GetRegisteredFragment stops handing out a
                // fragment that is being torn down.
                _registeredFragments.Remove(position);
                base.DestroyItem(container, position, objectValue);
            }

            /// <summary>
            /// Returns null when the position was never instantiated, has been destroyed, or its
            /// fragment has been collected, so every caller has to handle null.
            /// </summary>
            public Fragment GetRegisteredFragment(int position)
            {
                WeakReference<Fragment> fragmentReference;
                Fragment fragment;
                if (_registeredFragments.TryGetValue(position, out fragmentReference) &&
                    fragmentReference != null && fragmentReference.TryGetTarget(out fragment))
                {
                    return fragment;
                }
                else
                {
                    return null;
                }
            }

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                // Position 0 gets the translated, capitalized items label; any other position gets
                // the fixed text "Properties".
                return new Java.Lang.String(
                    position == 0 ? Translator.Translate(TranslatorConstants.Items, TranslationOutputStyle.Capitalized) : "Properties");
            }
        }

        /// <summary>
        /// Drawer toggle that also hides the keyboard while the drawer moves, and shows the items
        /// search field while the drawer is anywhere but fully closed.
        /// </summary>
        private class ObservationDrawerToggle : ActionBarDrawerToggle
        {
            private readonly ObservationActivity _activity;
            /// <summary>
            /// Remembers whether the search field is already shown, so that ShowSearchEditText runs
            /// once per opening rather than on every slide frame.
            /// </summary>
            private bool _searchVisisble;

            public ObservationDrawerToggle(ObservationActivity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) : base(activity,
                drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
            {
                _activity = activity;
                _searchVisisble = false;
            }

            public override void OnDrawerSlide(View drawerView, float slideOffset)
            {
                // Called on every slide callback, which means it runs many times during a single
                // drag.
                _activity.ObservationPresenter.HideKeyboard();

                // Example: offsets 0.1, 0.5 and 1.0 call ShowSearchEditText only at 0.1. Sliding
                // back to 0 hides the field and resets the flag, so the next opening shows it
                // again.
                if (slideOffset != 0 && !_searchVisisble)
                {
                    _activity.ShowSearchEditText();
                    _searchVisisble = true;
                }
                else if (slideOffset == 0)
                {
                    _activity.HideSearchEditText();
                    _searchVisisble = false;
                }

                // The base implementation animates the toolbar's drawer indicator, so it must
                // still run after the custom handling.
                base.OnDrawerSlide(drawerView, slideOffset);
            }
        }

        // interface IHasPictureUtility
        public string UserId { get { return AppParams.GetUserId(ApplicationContext); } }
        /// <summary>
        /// Read from the launching intent on each access. ItemId and SheetId are null when the
        /// extra is absent, and IsFirstSheet defaults to false.
        /// </summary>
        public string ItemId { get { return Intent.GetStringExtra(ParameterItemId); } }
        public string SheetId { get { return Intent.GetStringExtra(ParameterSheetId); } }
        public bool IsFirstSheet { get { return Intent.GetBooleanExtra(ParameterIsFirstSheet, false); } }

        // interface IObservationView
        public IItemInfoFooterPresenter ItemInfoFooterPresenter { get; private set; }

        /// <summary>
        /// Throws ApplicationException when accessed before CreateObservationPresenter has run in
        /// OnCreate, so an early callback fails with a clear message instead of a
        /// NullReferenceException.
        /// </summary>
        public IObservationPresenter ObservationPresenter
        {
            get {
                if (_presenter == null)
                {
                    throw new ApplicationException("Presenter cannot be null");
                }
                return _presenter;
            }
        }

        /// <summary>
        /// The same presenter instance as ObservationPresenter, exposed through its base interface
        /// with the same null guard.
        /// </summary>
        public IObservationPresenterBase ObservationPresenterBase
        {
            get {
                if (_presenter == null)
                {
                    throw new ApplicationException("Presenter cannot be null");
                }
                return _presenter;
            }
        }

        public IPictureUtility PictureUtility { get { return _pictureUtility; } }
        public TextView PagingTextView { get { return _pagingTextView; } }

        /// <summary>
        /// Both flags report false while the activity is not bound, without touching the binder.
        /// </summary>
        public bool IsConnected { get { return IsBoundToBluetoothService && BluetoothDeviceServiceBinder.GetBluetoothDeviceService().IsConnected; } }
        public bool IsConnecting { get { return IsBoundToBluetoothService && BluetoothDeviceServiceBinder.GetBluetoothDeviceService().IsConnecting; } }
        public ObservationBluetoothDevice ConnectedDevice
        {
            get {
                if (!IsBoundToBluetoothService)
                    return null;
                return BluetoothDeviceServiceBinder.GetBluetoothDeviceService().ConnectedDevice;
            }
        }
        /// <summary>
        /// Assigned from outside this class; the binder is used only when IsBoundToBluetoothService
        /// is true.
        /// </summary>
        public BluetoothDeviceService.BluetoothDeviceServiceBinder BluetoothDeviceServiceBinder { get; set; }

        public bool IsBoundToBluetoothService { get; set; }

        /// <summary>
        /// Builds the launch intent. Item navigation extras are not included here and must be added
        /// by the caller if wanted.
        /// </summary>
        public static Intent NewInstance(Context context, string sheetId, bool isFirstSheet)
        {
            var intent = new Intent(context, typeof(ObservationActivity));
            intent.PutExtra(ParameterSheetId, sheetId);
            intent.PutExtra(ParameterIsFirstSheet, isFirstSheet);
            return intent;
        }

        /// <summary>
        /// Presenters are created before any view lookup, the views are wired next, and only then
        /// are the presenters' create hooks called, so that those hooks find every view and helper
        /// already in place.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            Log.Debug(m => m("OnCreate"));
            base.OnCreate(bundle);
            // Init Essentials
            Xamarin.Essentials.Platform.Init(this, bundle);

            this.HideNotificationBar();

            SetContentView(Resource.Layout.ObservationView);

            // Must run before anything reads ObservationPresenter, including the drawer toggle and
            // OnCreateOptionsMenu.
            CreateObservationPresenter();

            CreatePictureUtility();


            var currentContext = ObservationApiContextManager.Instance.GetDefaultContext();
            // toolbar, sliding drawer and tabs/view pager
            _pagingTextView = FindViewById<TextView>(Resource.Id.pagingTextView);

            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            _parentCoordinatorLayout = FindViewById<CoordinatorLayout>(Resource.Id.coordinatorParent);

            _viewPager = FindViewById<ViewPager>(Resource.Id.leftViewPager);
            _adapter = new TabViewPagerAdapter(SupportFragmentManager);
            _viewPager.Adapter = _adapter;
            // A limit of 2 keeps the neighbouring page alive, and with only two pages both
            // fragments stay instantiated, so GetRegisteredFragment(0) still finds the items
            // fragment while the properties tab is showing.
            _viewPager.OffscreenPageLimit = 2;

            _tabLayoutItemsProperties = FindViewById<TabLayout>(Resource.Id.tlItemProperties);
            _tabLayoutItemsProperties.SetupWithViewPager(_viewPager);

            _drawerLayout = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            // When the layout has no drawer_layout, no toggle is created, and the drawer-related
            // methods below do nothing because of their null checks.
            if (_drawerLayout != null)
            {
                _drawerToggle = new ObservationDrawerToggle(this, _drawerLayout, Resource.String.drawer_open,
                    Resource.String.drawer_close);
                _drawerLayout.SetDrawerListener(_drawerToggle);

                _leftDrawer = FindViewById<RelativeLayout>(Resource.Id.left_drawer);
                // The width is computed only here. Rotation does not recreate the activity, and
                // the landscape branch measures the same short side, so the result stays valid.
                CalculateDrawerWidth();
            }

            _navigationView = FindViewById<ObservationItemNavigationView>(Resource.Id.navigationView);

            _footer = FindViewById<RelativeLayout>(Resource.Id.llItemInfoFooter);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.rvFooterItems);

            _itemInfoFooterHelper = new ItemInfoFooterHelper(this, recyclerView);

            

            _footerSettingsButton = FindViewById<ImageButton>(Resource.Id.btnFooterSettings);
            _footerSettingsButton.Click += FooterSettingsButtonClick;

            

            // Sets the result to Ok with the original intent up front, so a caller that started
            // this activity for a result gets Ok and its own extras back unless something replaces
            // them later.
            SetResult(Result.Ok, Intent);

            // Binding is asynchronous. The bound flag and the binder become available only later,
            // through their setters.
            BindToBluetoothService();

            ObservationPresenter.OnCreateObservationView(this);

            ItemInfoFooterPresenter.OnCreateItemInfoFooterView(this);
        }

        /// <summary>
        /// Both presenters come from the same default context; if there is no such context,
        /// creation stops with an exception before any view is set up.
        /// </summary>
        private void CreateObservationPresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            _presenter = context.CreateObservationPresenter();
            ItemInfoFooterPresenter = context.CreateItemInfoFooterPresenter();
        }

        private void CreatePictureUtility()
        {
            // Passes the activity itself as the Android host and, through a weak reference, as the
            // presenter holder. OnResumeFragments refreshes the activity reference with
            // UpdateActivity.
            _pictureUtility = new AndroidPictureUtility(this, new WeakReference<IHasObservationPresenter>(this));
        }

        /// <summary>
        /// Sets the drawer width to the smaller of 400dp and the screen's short side minus 40dp.
        /// Example: if the short side is 1080px, 40dp is 105px and 400dp is 1050px, then 1080 - 105
        /// = 975 is below 1050, so the width is 975px.
        /// </summary>
        private void CalculateDrawerWidth()
        {
            if (_leftDrawer != null)
            {
                Point size = new Point();
                WindowManager.DefaultDisplay.GetSize(size);

                // calculate min of 400dp and 40dp from right screen border
                ViewGroup.LayoutParams layoutParams = _leftDrawer.LayoutParameters;
                int maxWidth = (int) DpConverter.DpToPixels(400);
                int width;
                if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
                {
                    width = size.X - (int)DpConverter.DpToPixels(40);
                }
                else // landscape
                {
                    // In landscape, size.Y is the short side, so the drawer gets the same width as
                    // in portrait.
                    width = size.Y - (int) DpConverter.DpToPixels(40);
                }
                layoutParams.Width = width < maxWidth ? width : maxWidth;
                _leftDrawer.LayoutParameters = layoutParams;
            }
        }

        /// <summary>
        /// The menu content comes from ObservationMenuBuilder using the presenter's state, and the
        /// many InvalidateOptionsMenu calls in this class rebuild it through this method. Returning
        /// true keeps the menu shown.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            ObservationMenuBuilder.CreateObservationMenu(false, menu, ObservationPresenter);

            return true;
        }

        private void TabPropertiesOnClick(object sender, EventArgs eventArgs)
        {
            _viewPager.SetCurrentItem(1, true);
        }

        private void TabItemsOnClick(object sender, EventArgs eventArgs)
        {
            _viewPager.SetCurrentItem(0, true);
        }

        /// <summary>
        /// The dialog opens through the callback once Bluetooth is confirmed enabled.
        /// OnActivityResult also shows it when the enable-Bluetooth request comes back with Ok.
        /// </summary>
        public void OpenBluetoothDeviceSelectorDialog()
        {
            BluetoothHelper.CheckBluetoothEnabled(this, ShowBluetoothSelectorDialog);
        }

        /// <summary>
        /// Called after the user picks a device in the selector dialog; the presenter then connects
        /// the scanner.
        /// </summary>
        public void OnBluetoothDeviceSelectorDialogDeviceSelected()
        {
            ObservationPresenter.ConnectBluetoothScanner();
        }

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

        public void DisconnectDevice()
        {
            if (IsBoundToBluetoothService)
            {
                BluetoothDeviceServiceBinder?.GetBluetoothDeviceService().DisconnectDevice();
            }
        }


        /// <summary>
        /// When the activity is not bound, this only starts binding and does not use the MAC
        /// address, so the connect request has to be made again once binding has completed.
        /// </summary>
        public void ConnectDevice(string macAddress)
        {
            if (!IsBoundToBluetoothService)
            {
                BindToBluetoothService();
            }
            else
            {
                BluetoothDeviceServiceBinder.GetBluetoothDeviceService().ConnectDevice(macAddress);
            }
        }

        /// <summary>
        /// Guarded so that a bound connection is not replaced. Bind.AutoCreate starts the service
        /// if it is not already running.
        /// </summary>
        private void BindToBluetoothService()
        {
            if (!IsBoundToBluetoothService)
            {
                var intent = new Intent(this, typeof(BluetoothDeviceService));
                _bluetoothServiceConnection = new BluetoothDeviceServiceConnection(this);
                BindService(intent, _bluetoothServiceConnection, Bind.AutoCreate);
            }
        }

        /// <summary>
        /// Receiver event handlers. The other handlers post their work through RunOnUiThread, which
        /// runs it at once when already on the UI thread and queues it otherwise; this one calls
        /// the presenter directly.
        /// </summary>
        private void OnBluetoothDeviceConnectedEvent(ObservationBluetoothDevice observationBluetoothDevice)
        {
            ObservationPresenter.OnBluetoothDeviceConnected(observationBluetoothDevice);
        }

        /// <summary>
        /// After the presenter is told, the menu is rebuilt so that the device items show the
        /// failed connection.
        /// </summary>
        private void OnBluetoothDeviceConnectFailed(ObservationBluetoothDevice device, string message)
        {
            RunOnUiThread(() => {
                ObservationPresenter.OnBluetoothDeviceConnectFailed(device);
                InvalidateOptionsMenu();
            });
        }

        private void OnBluetoothDeviceDisconnected(ObservationBluetoothDevice device, string reason)
        {
            RunOnUiThread(() => {
                ObservationPresenter.OnBluetoothDeviceDisconnected(device, reason);
                InvalidateOptionsMenu();
            });
        }

        /// <summary>
        /// Only the scanned value is passed on; the device that sent it is not.
        /// </summary>
        private void OnBluetoothDeviceValueScanned(ObservationBluetoothDevice device, string scannedValue)
        {
            RunOnUiThread(() => {
                ObservationPresenter.OnBluetoothDeviceValueReceived(scannedValue);
            });
        }

        /// <summary>
        /// Barcodes from the broadcast intent go to the base presenter interface on the UI thread.
        /// </summary>
        private void OnIntentBarcodeReceived(string barcode)
        {
            RunOnUiThread(() => {
                ObservationPresenterBase.OnBarcodeReceivedFromIntent(barcode);
            });
        }

        /// <summary>
        /// Deferred while state is saved; OnResumeFragments then calls this again. The currently
        /// connected device is passed to the dialog.
        /// </summary>
        private void ShowBluetoothSelectorDialog()
        {
            if (_isStateAlreadySaved)
            {
                _pendingBluetoothDeviceSelectorDialog = true;
            }
            else
            {
                BluetoothDeviceSelectorDialogFragment.GetInstance(ObservationPresenter.GetConnectedBluetoothDevice()).Show(SupportFragmentManager, TagBluetoothDeviceSelectorDialog);
            }
        }

        /// <summary>
        /// Can be called from any thread because the snackbar is created on the UI thread. It is
        /// anchored to the coordinator layout, and the action text and action may be null.
        /// </summary>
        public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null)
        {
            RunOnUiThread(() => {
                SnackbarFactory.MakeSnackbar(_parentCoordinatorLayout, message, actionText, buttonAction).Show();
            });
        }

        #region IHasItemContextMenuView
        /// <summary>
        /// The outcome comes back in OnActivityResult under RequestCodeAddItem and, when Ok, goes
        /// to ProcessAddItemActivityResult.
        /// </summary>
        void IHasItemContextMenuView.OpenAddItemDialog(Trial trial, Item item)
        {
            var intent = AddItemActivity.CreateIntent(this, trial, item);
            this.StartActivityForResult(intent, RequestCodeAddItem);
        }

        /// <summary>
        /// Only the positive button deletes, through the presenter; the negative button just closes
        /// the dialog.
        /// </summary>
        void IHasItemContextMenuView.ShowConfirmDeleteItemDialog(string title, string message, string positiveButtonText,
            string negativeButtonText)
        {
            new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveButtonText, (sender, args) => { ObservationPresenter.DeleteItem(this); })
                .SetNegativeButton(negativeButtonText, (sender, args) => { })
                .Show();
        }
        #endregion

        #region IHasSubitemContextMenuView

        /// <summary>
        /// Shares the add-item result handling: RequestCodeAddSubItem is treated in
        /// OnActivityResult the same way as RequestCodeAddItem.
        /// </summary>
        void IHasSubitemContextMenuView.OpenAddSubitemDialog(Item parentItem, Item item)
        {
            var intent = AddSubitemActivity.CreateIntent(this, parentItem, item);
            this.StartActivityForResult(intent, RequestCodeAddSubItem);
        }

        void IHasSubitemContextMenuView.ShowConfirmDeleteSubitemDialog(string title, string message,
            string positiveButtonText, string negativeButtonText)
        {
            new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveButtonText, (sender, args) => { ObservationPresenter.DeleteSubitem(this); })
                .SetNegativeButton(negativeButtonText, (sender, args) => { })
                .Show();
        }

        #endregion

        #region IDynamicListViewSheetItemView
        /// <summary>
        /// Forwarded to the items fragment. If page 0 is not registered, the notification is
        /// dropped and onAfterInsertedAction is not run either.
        /// </summary>
        void IDynamicListViewSheetItemView.NotifyItemInserted(List<ListViewSheetItem> items, int index,
            Action onAfterInsertedAction)
        {
            ObservationItemsFragment?.NotifyItemInserted(items, index, onAfterInsertedAction);
        }

        /// <summary>
        /// A null count leads to no notification at all; a change is reported only for an explicit
        /// range.
        /// </summary>
        void IDynamicListViewSheetItemView.NotifyItemsChanged(int startIndex, int? itemCount)
        {
            if (itemCount.HasValue)
            {
                ObservationItemsFragment?.NotifyItemRangeChanged(startIndex, itemCount.Value);
            }
        }

        void IDynamicListViewSheetItemView.NotifyItemRemoved(List<ListViewSheetItem> items, int index,
            Action onAfterRemovedAction)
        {
            ObservationItemsFragment?.NotifyItemRemoved(items, index, onAfterRemovedAction);
        }

        /// <summary>
        /// Reuses the refine-finished path to reload the presenter's refined list, with index 0 and
        /// no follow-up action.
        /// </summary>
        void IDynamicListViewSheetItemView.NotifyItemRefinementChanged()
        {
            OnRefineItemsFinished(ObservationPresenter.RefinedListViewSheetItems, 0, false, null);
        }
        #endregion

        #region IRefinableView
        void IRefinableView.OpenRefineDialog()
        {
            var intent = RefineSortActivity.CreateIntent(this);
            StartActivityForResult(intent, RequestCodeRefine);
        }

        /// <summary>
        /// Cannot be dismissed except through OK, which runs positiveButtonAction. It is posted to
        /// the UI thread so it can be called from any thread.
        /// </summary>
        void IRefinableView.ShowMessageToUser(string title, string message, Action positiveButtonAction)
        {
            RunOnUiThread(() => {
                new Android.App.AlertDialog.Builder(this)
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetCancelable(false)
                    .SetPositiveButton("OK", (sender, args) => { positiveButtonAction(); })
                    .Create().Show();
            });
        }
        #endregion

        #region IRefineView
        /// <summary>
        /// Only the list reload and afterRefineAction are used; the selected index and the
        /// properties flag play no part here. Both run together on the UI thread, with the reload
        /// first.
        /// </summary>
        public void OnRefineItemsFinished(List<ListViewSheetItem> sortedListViewSheetItems, int selectedItemIndex,
            bool propertiesHaveBeenRefreshed, Action afterRefineAction)
        {
            RunOnUiThread(() => {
                ReloadItems(sortedListViewSheetItems);
                afterRefineAction?.Invoke();
            });
        }

        public void SetRefineButtonActive(bool isActive)
        {
            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.SetRefineButtonActive(isActive);
            }
        }

        public void SetPropertyRefinementButtonActive(bool isActive)
        {
            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.SetPropertyRefinementButtonActive(isActive);
            }
        }

        /// <summary>
        /// Shows a spinner that cannot be cancelled, titled with the translated items label, and
        /// returns it wrapped in SortingItemsDialog to the caller.
        /// </summary>
        public ISortingItemsDialog ShowSortingItemsDialog()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            var dialog = new ProgressDialog(this)
            {
                
            };
            dialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            dialog.SetTitle($"Sorting {context.Translator.Translate(TranslatorConstants.Items)}");
            dialog.SetMessage("Please wait...");
            dialog.Indeterminate = true;
            dialog.SetCancelable(false);
            dialog.Show();

            return new SortingItemsDialog(dialog);
        }

        /// <summary>
        /// Reloads the properties pager inside the details fragment, which must already be added.
        /// </summary>
        public void OnSelectedPropertiesHaveChanged()
        {
            ObservationDetailsFragment.ReloadViewPager();
        }
        #endregion

        /// <summary>
        /// The overview and context-information branches run whatever resultCode is, because
        /// properties may have changed there. The picture branches do their file work in the
        /// background and then notify the presenter. The branches in the final else act only on
        /// Result.Ok and otherwise pass to the base.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == RequestCodeOverview)
            {
                // could have changed properties in overview
                ObservationPresenter.OnObservationViewReturnedFromOverview(this);
                ItemInfoFooterPresenter.OnAfterFooterSettingsChanged(this);
            }
            else if (requestCode == RequestCodeContextInformationView)
            {
                // could have changed properties in context information
                ObservationPresenter.OnObservationViewReturnedFromOverview(this);
                ItemInfoFooterPresenter.OnAfterFooterSettingsChanged(this);
            }
            else if (requestCode == RequestCodeTakePicture)
            {
                // The background function returns true only because RunInBackground needs a result
                // type; the post-execute step ignores it.
                this.RunInBackground(null, () => {
                    ((AndroidPictureUtility) PictureUtility).OnAndroidPictureTaken(resultCode);
                    return true;
                }, result => {
                    ObservationPresenter.OnAfterPictureTaken();
                });
            }
            else if (requestCode == RequestCodeChoosePicture)
            {
                this.RunInBackground(null, () => {
                    ((AndroidPictureUtility) PictureUtility).OnAndroidPictureSelected(resultCode, data);
                    return true;
                }, result => {
                    ObservationPresenter.OnAfterPictureTaken();
                });
            }
            else if (requestCode == BluetoothHelper.RequestEnableBluetooth)
            {
                if (resultCode == Result.Ok)
                {
                    ShowBluetoothSelectorDialog();
                }
                else
                {
                    ShowBluetoothErrorMessage("Bluetooth has to be enabled to connect with devices.");
                }
            }
            else if (requestCode == RequestCodeFullscreenPhoto)
            {
                // The fullscreen photo activity signals a deletion through this action and gives
                // the photo id as an extra. Any other return deletes nothing.
                if (data != null && data.Action == "ActionDeletePhoto")
                {
                    var photoId = data.GetStringExtra("ExtrasPhotoId");
                    ObservationPresenter.DeletePhoto(null, PictureUtility, photoId);
                }
            }
            else
            {
                // Cancelled or otherwise non-Ok results for these codes fall through to the base
                // implementation.
                if (requestCode == RequestCodeEditSheet && resultCode == Result.Ok)
                {
                    ObservationPresenter.UpdateSheetDisplayNameAndDescription(true);
                }
                else if (requestCode == RequestCodeRefine && resultCode == Result.Ok)
                {
                    ObservationPresenter.OnRefineCompleted(this);
                }
                else if ((requestCode == RequestCodeAddItem || requestCode == RequestCodeAddSubItem) && resultCode == Result.Ok)
                {
                    ProcessAddItemActivityResult(data);
                }
                else if (requestCode == RequestCodeItemInfoFooterSettings && resultCode == Result.Ok)
                {
                    ItemInfoFooterPresenter.OnAfterFooterSettingsChanged(this);
                    ToggleItemInfoFooter();
                }
                else
                {
                    base.OnActivityResult(requestCode, resultCode, data);
                }
            }
        }

        /// <summary>
        /// A missing ResultItemCount reads as -1 and becomes null, and a missing ResultType counts
        /// as New. Example: extras with id "x", index 3 and no count call OnAfterItemAdded("x", 3,
        /// null). A result type other than New or Updated is ignored.
        /// </summary>
        private void ProcessAddItemActivityResult(Intent data)
        {
            var itemId = data.GetStringExtra("ResultItemId");
            var itemIndex = data.GetIntExtra("ResultItemIndex", 0);
            var itemCount = data.GetIntExtra("ResultItemCount", -1);
            var resultType = (ResultType)data.GetIntExtra("ResultType", (int) ResultType.New);
            if (resultType == ResultType.New)
            {
                _presenter.OnAfterItemAdded(itemId, itemIndex, itemCount == -1 ? (int?)null : itemCount);
            }
            else if (resultType == ResultType.Updated)
            {
                _presenter.OnAfterItemUpdated(itemId, itemIndex, itemCount == -1 ? (int?)null : itemCount);
            }
        }

        /// <summary>
        /// Does nothing while the items fragment is not registered. The refinement text is
        /// refreshed after the reload so that the paging text matches the new list.
        /// </summary>
        public void ReloadItems(List<ListViewSheetItem> listViewSheetItems)
        {
            var fragment = ObservationItemsFragment;
            if (fragment != null)
            {
                fragment.ReloadItems(listViewSheetItems);
                fragment.UpdateRefinementText();  // refresh paging text
            }
        }

        /// <summary>
        /// Throws when the details fragment has not been added yet. InitializeDetailsFragment adds
        /// it on the first OnResumeFragments, and its commit happens later, so this must not be
        /// called before then.
        /// </summary>
        public void RefreshDetailsView()
        {
            RunOnUiThread(() => {
                var fragment = ObservationDetailsFragment;
                if (fragment == null)
                {
                    throw new ApplicationException("RefreshDetailsView - details fragment not set");
                }
                fragment.OnCurrentItemChanged();
            });
        }

        /// <summary>
        /// The next three overrides only add lifecycle debug logging around the base behaviour.
        /// </summary>
        public override void OnWindowAttributesChanged(WindowManagerLayoutParams @params)
        {
            base.OnWindowAttributesChanged(@params);
           Log.Debug(m => m("OnWindowAttributesChanged"));
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
           Log.Debug(m => m($"OnWindowFocusChanged: hasFocus = {hasFocus}"));

        }
        protected override void OnPostResume()
        {
            base.OnPostResume();
           Log.Debug(m => m("OnPostResume"));
        }

        /// <summary>
        /// This and the other details-fragment forwarders without a null check require the details
        /// fragment to already exist.
        /// </summary>
        public void UpdatePropertyValues()
        {
            ObservationDetailsFragment.UpdatePropertyValues();
        }

        public void JumpToFirstPropertyView()
        {
            ObservationDetailsFragment.JumpToFirstPropertyView();
        }

        /// <summary>
        /// Order of updates: the list selection, then the details view (posted to the UI thread),
        /// then the navigation bar, then the menu rebuild.
        /// </summary>
        public void SelectedListViewSheetItemChanged(ListViewSheetItem listViewSheetItem)
        {
            if (listViewSheetItem == null) throw new ArgumentNullException(nameof(listViewSheetItem));

            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.SetSelectedItem(listViewSheetItem);
            }

            RefreshDetailsView();
            _navigationView.SelectedItemChanged();
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// The saved-state flag is set first, so any dialog request from here on is deferred. Both
        /// receivers are unregistered and nulled, so OnResumeFragments creates fresh ones.
        /// </summary>
        protected override void OnPause()
        {
            Log.Debug(m => m("OnPause"));
            _isStateAlreadySaved = true;

            if (_barcodeIntentReceiver != null)
            {
                UnregisterReceiver(_barcodeIntentReceiver);
                _barcodeIntentReceiver = null;
            }

            if (_bluetoothDeviceReceiver != null)
            {
                LocalBroadcastManager.GetInstance(this).UnregisterReceiver(_bluetoothDeviceReceiver);
                _bluetoothDeviceReceiver = null;
            }

            base.OnPause();

            GCHelper.CollectOnNougat();

            ObservationPresenter.OnPauseObservationView(this);
        }

        /// <summary>
        /// Unbinds only when the activity is bound. OnPause normally nulls both receivers before
        /// this point, so the unsubscribe blocks act only on receivers that are still set.
        /// </summary>
        protected override void OnDestroy()
        {
            Log.Debug(m => m("OnDestroy"));
            base.OnDestroy();

            if (IsBoundToBluetoothService)
            {
                UnbindService(_bluetoothServiceConnection);
            }
            ObservationPresenter.OnDestroyObservationView(this);
            ItemInfoFooterPresenter.OnDestroyItemInfoFooterView();

            if (_bluetoothDeviceReceiver != null)
            {
                _bluetoothDeviceReceiver.Connected -= OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed -= OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected -= OnBluetoothDeviceDisconnected;
                _bluetoothDeviceReceiver.ValueScanned -= OnBluetoothDeviceValueScanned;
            }

            if (_barcodeIntentReceiver != null)
            {
                _barcodeIntentReceiver.OnBarcodeReceived -= OnIntentBarcodeReceived;
            }
        }
        #region Navigation
        /// <summary>
        /// Both drawer helpers do nothing, or return false, when the layout has no drawer.
        /// </summary>
        public void CloseLeftDrawer()
        {
            if (_drawerLayout != null)
            {
                _drawerLayout.CloseDrawer(DrawerGravityLeft);
            }
        }

        public bool IsLeftDrawerOpen()
        {
            return _drawerLayout != null && _drawerLayout.IsDrawerOpen(DrawerGravityLeft);
        }

        /// <summary>
        /// The presenter can veto leaving: when OnLeave returns false, the back press is consumed
        /// and the activity stays open.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ObservationPresenter.OnLeave())
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Add and edit actions go ahead only when the presenter allows leaving the view, while
        /// delete, device and sheet actions are always passed on. The drawer toggle is checked last
        /// so that it can handle the home button.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menuProceedToOverview)
            {
                var fragment = _adapter.GetRegisteredFragment(0) as ObservationItemsFragment;
                if (fragment != null)
                {
#pragma warning disable 4014
                    Task.Run(() => fragment.ScanForNavigation());
#pragma warning restore 4014
                }
                return true;
            }
            else if (item.ItemId == Resource.Id.menuSheetProperties)
            {
                ObservationPresenter.NavigateToGridOverview(this);
                return true;
            }
            else if (item.ItemId == Resource.Id.menuContextInformation)
            {
                OpenContextInformationForCurrentItem();
                return true;
            }
            else if (item.ItemId == Resource.Id.menuItemsAdd)
            {
                if (ObservationPresenter.CanLeaveObservationView())
                {
                    ObservationPresenter.OnAddItemClicked(this);
                }
                return true;
            }
            else if (item.ItemId == Resource.Id.menuItemsEdit)
            {
                if (ObservationPresenter.CanLeaveObservationView())
                {
                    ObservationPresenter.OnEditItemClicked(this);
                }
                return true;
            }
            else if (item.ItemId == Resource.Id.menuItemsDelete)
            {
                ObservationPresenter.OnDeleteItemClicked(this);
                return true;
            }
            else if (item.ItemId == Resource.Id.menuSubitemsAdd)
            {
                if (ObservationPresenter.CanLeaveObservationView())
                {
                    ObservationPresenter.OnAddSubitemClicked(this);
                }
                return true;
            }
            else if (item.ItemId == Resource.Id.menuSubitemsEdit)
            {
                if (ObservationPresenter.CanLeaveObservationView())
                {
                    ObservationPresenter.OnEditSubitemClicked(this);
                }
                return true;
            }
            else if (item.ItemId == Resource.Id.menuSubitemsDelete)
            {
                ObservationPresenter.OnDeleteSubitemClicked(this);
                return true;
            }
            else if (item.ItemId == Resource.Id.menuDeviceSelectorConnect)
            {
                ObservationPresenter.OnSelectBluetoothDeviceClicked(this);
                return true;
            }
            else if (item.ItemId == Resource.Id.menuDeviceSelectorReconnect)
            {
                ObservationPresenter.ConnectBluetoothScanner();
                return true;
            }
            else if (item.ItemId == Resource.Id.menuEditSheet)
            {
                ObservationPresenter.OnEditSheetClicked();
                return true;
            }
            else if (_drawerToggle != null && _drawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Runs instead of activity recreation for the configuration changes declared on the
        /// attribute.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            // Pass any configuration change to the drawer toggls
            if (_drawerToggle != null)
            {
                _drawerToggle.OnConfigurationChanged(newConfig);
            }

            // Hide the keyboard after a screen switch.
            ObservationPresenter.HideKeyboard();

            base.OnConfigurationChanged(newConfig);
        }
        #endregion

        #region central navigation methods

        /// <summary>
        /// Requires a selected item, because its ItemId is passed to the overview. The result
        /// returns under RequestCodeOverview.
        /// </summary>
        public void OpenObservationOverviewForCurrentSheet()
        {
            var intent = ObservationOverviewActivity.NewInstance(this, SheetId,
                ObservationPresenter.SelectedListViewSheetItem.Item.ItemId);
            StartActivityForResult(intent, RequestCodeOverview);
        }

        public void OpenContextInformationForCurrentItem()
        {
            var intent = ContextInformationActivity.NewInstance(this);
            StartActivityForResult(intent, RequestCodeContextInformationView);
        }
        #endregion

        #region private view handling methods
        /// <summary>
        /// The details fragment lives in content_frame and is looked up there by id on every
        /// access, so the property is null until the add transaction has executed.
        /// </summary>
        private int ObservationDetailsFragmentId { get { return Resource.Id.content_frame; } }

        private ObservationDetailsFragment ObservationDetailsFragment {
          get { return SupportFragmentManager.FindFragmentById(ObservationDetailsFragmentId) as ObservationDetailsFragment; }
        }
        
        /// <summary>
        /// Null before OnCreate creates the adapter, and whenever page 0 is not registered.
        /// </summary>
        private ObservationItemsFragment ObservationItemsFragment
        {
            get {
                if (_adapter == null)
                {
                    return null;
                }
                return _adapter.GetRegisteredFragment(0) as ObservationItemsFragment;
            }
        }

        /// <summary>
        /// Returns early when a details fragment already exists, for example one the fragment
        /// manager kept, so repeated resumes add only one. Commit is asynchronous, so
        /// ObservationDetailsFragment may still be null right after this method.
        /// </summary>
        private void InitializeDetailsFragment()
        {
            if (ObservationDetailsFragment != null)
            {
                return;
            }

            var fragment = ObservationDetailsFragment.NewInstance(UserId, SheetId);
            // Logs the time taken to build and commit the transaction.
            using (LogUtils.TimedDebugLog(Log,
                ms => $"InitializeDetailsFragment - added detail fragment in {ms} ms")) {
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Add(ObservationDetailsFragmentId, fragment);
                transaction.SetTransition(FragmentTransaction.TransitNone);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Called by the drawer toggle during slides; both methods do nothing while the items
        /// fragment is not registered.
        /// </summary>
        private void ShowSearchEditText() {
            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.ShowSearchEditText();
            }
        }

        private void HideSearchEditText() {
            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.RemoveSearchEditText();
            }
        }

        public void SetTitleAndSubtitle(string title, string subtitle)
        {
            SupportActionBar.Title = title;
            SupportActionBar.Subtitle = subtitle;
        }

        public void ShowItemProperties() {
          ObservationDetailsFragment.ShowItemProperties();
        }

        public void ShowSubitemProperties() {
          ObservationDetailsFragment.ShowSubitemProperties();
        }
        #endregion

        #region processing methods
        /// <summary>
        /// Runs after the fragments have resumed, when fragment transactions are allowed again. The
        /// flag is cleared first so that the dialogs replayed below are shown rather than deferred
        /// again.
        /// </summary>
        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();
            Log.Debug(m => m("OnResumeFragments"));

            _isStateAlreadySaved = false;

            ObservationPresenter.OnResumeObservationView(this);
            ItemInfoFooterPresenter.OnResumeItemInfoFooterView(this);

            if (_drawerToggle != null)
            {
                _drawerToggle.SyncState();
            }

            ((AndroidPictureUtility)PictureUtility).UpdateActivity(this);
            // Rebuilds the menu so that device and item entries match the state after returning.
            InvalidateOptionsMenu();

            InitializeDetailsFragment();
            ToggleItemInfoFooter();

            // The pending fields are cleared only after the replay, and the replay uses the items
            // and barcode captured when the request was deferred.
            if (_pendingItemSelectionDialog)
            {
                ShowItemSelectionDialog(_pendingItemSelectionDialogItems, _pendingItemSelectionDialogBarcode);
                _pendingItemSelectionDialog = false;
                _pendingItemSelectionDialogBarcode = null;
                _pendingItemSelectionDialogItems = null;
            }

            if (_pendingBluetoothDeviceSelectorDialog)
            {
                ShowBluetoothSelectorDialog();
                _pendingBluetoothDeviceSelectorDialog = false;
            }

            // Recreated on every resume, because OnPause nulls the receivers; the action and extra
            // key come from the presenter.
            if (_barcodeIntentReceiver == null)
            {
                _barcodeIntentReceiver = new BarcodeIntentReceiver(ObservationPresenter.BarcodeScanIntentExtraBarcode);
                _barcodeIntentReceiver.OnBarcodeReceived += OnIntentBarcodeReceived;
                RegisterReceiver(_barcodeIntentReceiver, new IntentFilter(ObservationPresenter.BarcodeScanIntentAction));
            }

            if (_bluetoothDeviceReceiver == null)
            {
                _bluetoothDeviceReceiver = new BluetoothDeviceServiceBroadcastReceiver();
                _bluetoothDeviceReceiver.Connected += OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed += OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected += OnBluetoothDeviceDisconnected;
                _bluetoothDeviceReceiver.ValueScanned += OnBluetoothDeviceValueScanned;
                // Registered with LocalBroadcastManager, so it only sees broadcasts sent within
                // this app on that action.
                LocalBroadcastManager.GetInstance(this).RegisterReceiver(_bluetoothDeviceReceiver, new IntentFilter("com.norvevia.observationapi.BluetoothDeviceService.BluetoothBroadcasts"));
            }

            // Runs on the first resume only, and only when the intent asks for it. The sheet item
            // is looked up once, before waiting for the items.
            if (Intent.GetBooleanExtra(ParameterShouldNavigateToItem, false) && _firstTimeShouldNavigate) {
                _firstTimeShouldNavigate = false;
                var sheetItem = ObservationPresenter.GetSheetItem(ObservationPresenter.Sheet.SheetId, ItemId);

                // Waits for the presenter's items-ready signal, finds the item with the intent's
                // ItemId and skips the signal when no item matches. It then waits until the
                // details fragment exists, since its commit is asynchronous, before setting the
                // title and navigating.
                ObservationPresenter.OnItemsReady.SubscribeOn(RxApp.MainThreadScheduler).Select(_ =>
                {
                    return ObservationPresenter.Items.Find(item => item.ItemId == ItemId);
                })
                .Where(item => item != null)
                .Select(item => new ListViewSheetItem(ObservationPresenter.Sheet, sheetItem, item))
                .Subscribe((lvsi) =>
                {
                    this.WhenAnyValue(x => x.ObservationDetailsFragment).SubscribeOn(RxApp.MainThreadScheduler)
                    .Where((frag) => frag != null)
                    .Subscribe((frag) =>
                    {
                        Title = lvsi.Sheet.DisplayName;
                        ObservationPresenter.NavigateToItem(this, lvsi, true);
                    });
                });
            }
        }
        #endregion

        /// <summary>
        /// While state is saved, the request replaces any earlier pending one. When a selection
        /// dialog is already showing, the new items and barcode are discarded.
        /// </summary>
        public void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode)
        {
            if (_isStateAlreadySaved)
            {
                _pendingItemSelectionDialog = true;
                _pendingItemSelectionDialogItems = items;
                _pendingItemSelectionDialogBarcode = barcode;
            }
            else
            {
                if (!_itemSelectionDialogIsActive)
                {
                    ItemSelectionDialogFragment.GetInstance(items, barcode).Show(SupportFragmentManager, TagItemSelectionDialog);
                    _itemSelectionDialogIsActive = true;
                }
            }
        }

        /// <summary>
        /// Called when the selection dialog closes, so that the next request may show a new dialog.
        /// </summary>
        public void OnItemSelectionDialogDismissed()
        {
            _itemSelectionDialogIsActive = false;
        }

        /// <summary>
        /// A deletion made in the fullscreen view comes back through the RequestCodeFullscreenPhoto
        /// branch of OnActivityResult.
        /// </summary>
        public void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed)
        {
            var intent = FullscreenPhotoActivity.CreateIntent(this, photoId, photoPath, deleteAllowed);
            StartActivityForResult(intent, RequestCodeFullscreenPhoto);
        }

        public void OnCurrentItemChanged()
        {
            ObservationDetailsFragment.OnCurrentItemChanged();
        }

        /// <summary>
        /// Posted to the UI thread, and skipped if the footer helper is not set.
        /// </summary>
        public void UpdateItemInfoFooterInView(List<KeyValuePair<string, string>> footerItems)
        {
            RunOnUiThread(() => {
                if (_itemInfoFooterHelper != null)
                {
                    _itemInfoFooterHelper.SetFooterItems(footerItems);
                }
            });
        }

        /// <summary>
        /// On Ok, the result makes the presenter reload its footer settings and then recomputes the
        /// footer's visibility.
        /// </summary>
        private void FooterSettingsButtonClick(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(ItemInfoFooterSettingsActivity));
            StartActivityForResult(intent, RequestCodeItemInfoFooterSettings);
        }

        /// <summary>
        /// Unlike the IRefinableView overload, this is not posted to the UI thread, so callers must
        /// already be on it; OK only closes the dialog.
        /// </summary>
        public void ShowMessageToUser(string title, string message)
        {
            new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("OK", (sender, args) => { })
                .Create().Show();
        }

        public void NavigateToPropertyIndex(int index)
        {
            ObservationDetailsFragment.NavigateToPropertyIndex(index);
        }

        public bool HideKeyboardAndClearFocus()
        {
            return ObservationDetailsFragment.HideKeyboardAndClearFocus();
        }

       

        #region ILoadingItemsDialog
        /// <summary>
        /// Same spinner setup as the sorting dialog, titled "Loading" with the translated items
        /// label, and returned wrapped in LoadingItemsDialog.
        /// </summary>
        public ILoadingItemsDialog ShowLoadingItemsDialog()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            var dialog = new ProgressDialog(this)
            {
                
            };
            dialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            var itemsText = context.Translator.Translate(TranslatorConstants.Items);
            dialog.SetTitle($"Loading {itemsText}");
            dialog.SetMessage("Please wait...");
            dialog.Indeterminate = true;
            dialog.SetCancelable(false);
            dialog.Show();

            return new LoadingItemsDialog(dialog);
        }
        #endregion

        public void SetItems(List<ListViewSheetItem> listViewSheetItems)
        {
            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.SetItems(listViewSheetItems);
            }
        }

        /// <summary>
        /// Starting the wrapper is posted to the UI thread, so callers on any thread can use it;
        /// OnActivityResult uses it for picture processing.
        /// </summary>
        public void RunInBackground<TResult>(Action preExecute, Func<TResult> backgroundTask, Action<TResult> postExecute)
        {
            RunOnUiThread(() => {
                AsyncTaskWrapper<TResult>.RunInBackground(preExecute, backgroundTask, postExecute);
            });
        }

        public void OpenEditSheetDialog()
        {
            var intent = SheetDetailsActivity.CreateIntent(this, SheetId);
            this.StartActivityForResult(intent, RequestCodeEditSheet);
        }

        /// <summary>
        /// Dropped silently while no details fragment exists.
        /// </summary>
        public void OnPropertyValueScanned(string scannedValue)
        {
            ObservationDetailsFragment?.OnPropertyValueScanned(scannedValue);
        }

        public void SetFilterButtonActive(bool isActive)
        {
            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.SetFilterButtonActive(isActive);
            }
        }

        public void OpenItemFilterDialog()
        {
            if (ObservationItemsFragment != null)
            {
                ObservationItemsFragment.OpenItemFilterDialog(true);
            }
        }

        private void BarcodeReceivedFromIntent(string barcode)
        {
            ObservationPresenter.JumpToBarcodeMatch(barcode);
        }

        public void ConnectCurrentDevice()
        {
            ObservationPresenter.AutoConnectLastBluetoothScannerIfNeeded();
        }

        public void NavigateToPreviousObservationItem()
        {
            ObservationPresenter.NavigateToPreviousObservationItem();
        }

        public void NavigateToNextObservationItem()
        {
            ObservationPresenter.NavigateToNextObservationItem();
        }

        public void UpdateItemInfoFooter(bool refreshPropertyList = true)
        {
            ItemInfoFooterPresenter.UpdateItemInfoFooter(this, refreshPropertyList);
        }

        /// <summary>
        /// Example: an item named "Plot 7" with barcode "A12" gives ("Plot 7 (A12)", description),
        /// and a null or empty barcode leaves the name unchanged. Requires a selected item.
        /// </summary>
        public (string, string) ItemNavigationDisplayTexts {
            get {
                var item = ObservationPresenter.SelectedListViewSheetItem.Item;
                var displayText = item.DisplayName;
                if (!String.IsNullOrEmpty(item.Barcode))
                {
                    displayText += (" (" + item.Barcode + ")");
                }
                return (displayText, item.Description);
            }
        }

        /// <summary>
        /// Gone removes the footer from the layout entirely. This runs on every resume and after
        /// the footer settings return with Ok.
        /// </summary>
        private void ToggleItemInfoFooter()
        {
            if (ItemInfoFooterPresenter.ShowItemInfoFooter())
            {
                _footer.Visibility = ViewStates.Visible;
            }
            else
            {
                _footer.Visibility = ViewStates.Gone;
            }
        }
    }
}
