/*
 * Drives the landscape overview screen of an observation sheet: a scrolling list of sheet items
 * beside a view pager of value views, an item navigation header and an optional item info footer.
 * The overview presenter and the footer presenter both come from the default context, and OnCreate
 * uses them right after base.OnCreate returns, so they must exist by then. User actions are passed
 * to the presenter, which calls back through the view interfaces implemented here to change the
 * list, the selection, dialogs and menus. Child screens return through OnActivityResult, matched
 * by request code. Between OnPause and OnResumeFragments, requests to show fragment dialogs are
 * stored and shown again on resume, and the barcode and Bluetooth receivers are registered only
 * while the activity is resumed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

using Android;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using ZXing.Mobile;
using ZXing.Net.Mobile.Android;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ContextInformation;
using Java.Lang;
using Exception = System.Exception;
using String = System.String;
using Object = Java.Lang.Object;
using AndroidX.Core.Content;
using Google.Android.Material.Snackbar;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using static NORVEVIA.ObservationApi.Client.Core.ObservationSheetItemsLoader;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.BaseGrid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.BroadcastReceivers;
using static NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews.ObservationItemNavigationView;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using NORVEVIA.ObservationApi.Client.UI.Droid.Services;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Overview
{
    /// <summary>
    /// SensorLandscape allows either landscape direction. Because orientation, screen size and
    /// keyboard changes are listed in ConfigurationChanges, Android passes those changes to the
    /// running activity instead of recreating it, so the presenter and list state survive rotation
    /// and keyboard changes.
    /// </summary>
    [Activity(Label = "Observation Overview",
        Theme = "@style/ObsApi",
        ScreenOrientation = ScreenOrientation.SensorLandscape,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    public class ObservationOverviewActivity : BaseGridActivity,
        IObservationOverviewView, IRefinableView, IHasItemContextMenuView, IDynamicListViewSheetItemView,
        IHasSubitemContextMenuView, IHasBluetoothDeviceSelectorOptionView, IHasPictureUtility, IItemSelectionDialogDismissListener, 
        IHasObservationPresenter, IItemInfoFooterView, IDelegate

    {
        /// <summary>
        /// Set together with the overview presenter in CreateObservationPresenter, from the same
        /// default context, and used for all footer updates.
        /// </summary>
        public IItemInfoFooterPresenter ItemInfoFooterPresenter { get; private set; }

        /// <summary>
        /// Returns the same instance as ObservationPresenterBase. It is null until
        /// CreateObservationPresenter has run.
        /// </summary>
        public IObservationOverviewPresenter ObservationOverviewPresenter => _presenter;

        public override IObservationPresenterBase ObservationPresenterBase => _presenter;

        /// <summary>
        /// This view has no single-item observation presenter, so this returns null. The overview
        /// presenter is reached through ObservationPresenterBase and ObservationOverviewPresenter
        /// instead.
        /// </summary>
        public IObservationPresenter ObservationPresenter => null;

        public bool IsOverview => true;

        public IPictureUtility PictureUtility => _pictureUtility;

        /// <summary>
        /// Backed by the base field _selectedItemIndex. SetSelectedItemIndexInItemsList and the
        /// insert and remove notifications keep it up to date.
        /// </summary>
        public override int SelectedItemIndex => _selectedItemIndex;

        /// <summary>
        /// Falls back to 0 while no presenter exists yet, so layout code can ask for it early.
        /// </summary>
        protected override int MinPropertyViewWidth => ObservationPresenterBase?.MinimumPropertyViewWidth ?? 0;

        /// <summary>
        /// The ids keep the order of the presenter's RefinedProperties, which gives the column
        /// order used by the grid.
        /// </summary>
        protected override string[] PropertyIds => ObservationPresenterBase.RefinedProperties.Select(p => p.PropertyId).ToArray();

        public override List<ListViewSheetItem> RefinedListViewSheetItems => ObservationPresenterBase.RefinedListViewSheetItems;

        /// <summary>
        /// Null when there is no presenter or nothing is pinned. OnCreateOptionsMenu reads the same
        /// presenter value to choose between the Pin and Unpin labels.
        /// </summary>
        public override string CurrentlyPinnedItemId => ObservationOverviewPresenter?.CurrentlyPinnedItemId;

        public override int ValueViewLayout => Resource.Layout.ObservationOverviewItemsValueView;

        public override bool SmallerRows => false;

        private const string TagRefineDialog = "TagOverviewRefineDialog";
        private const string TagAddItemsDialog = "TagObservationViewAddItemsDialog";
        private const string TagAddSubitemsDialog = "TagObservationViewAddSubitemsDialog";

        #region Parameters

        /// <summary>
        /// Intent extra key for the item to select at start. NewInstance writes it and OnCreate
        /// reads it.
        /// </summary>
        public const string ParameterSelectedItemId = "SelectedItemId";

        #endregion

        /// <summary>
        /// Each request code identifies one child screen in OnActivityResult. That method tests the
        /// picture and Bluetooth codes first, and the first branch that matches wins, so these
        /// values must differ from each other and from those codes.
        /// </summary>
        private const int RequestCodeEditSheet = 1450;
        private const int RequestCodeFullscreenPhoto = 1323;

        private const int RequestCodeRefine = 7334;
        private const int RequestCodeSelectProperties = 7443;

        private const int RequestCodeAddItem = 2334;
        private const int RequestCodeAddSubItem = 2337;

        private const int RequestCodeFilterItems = 7748;
        /// <summary>
        /// Ids for the two menu entries that OnCreateOptionsMenu adds in code, as opposed to
        /// inflated resource ids. OnOptionsItemSelected handles both.
        /// </summary>
        private const int MenuItemIdHideNavigationView = 55736;
        private const int MenuItemIdPin = 4869;

        /// <summary>
        /// Result of ItemInfoFooterSettingsActivity. On Ok the footer is re-read and its visibility
        /// applied again.
        /// </summary>
        private const int RequestCodeItemInfoFooterSettings = 55893;
        
        /// <summary>
        /// ContextInformationActivity is started with this code. OnActivityResult has no branch for
        /// it, so its result goes to the base class.
        /// </summary>
        private const int RequestCodeContextInformationView = 2459;

        /// <summary>
        /// True from OnPause until OnResumeFragments. Showing a DialogFragment after Android has
        /// saved the activity state can throw, so while this is true the dialog methods record a
        /// pending flag instead of showing anything.
        /// </summary>
        private bool _isStateAlreadySaved = false;
        /// <summary>
        /// Set when the Bluetooth selector is requested while the state is saved. The request is
        /// carried out and cleared in OnResumeFragments.
        /// </summary>
        private bool _pendingBluetoothDeviceSelectorDialog = false;
        private const string TagBluetoothDeviceSelectorDialog = "TagBluetoothDeviceSelectorDialog";
        private const string TagItemSelectionDialog = "TagItemSelectionDialog";
        /// <summary>
        /// Arguments kept for a deferred item selection dialog, together with
        /// _pendingItemSelectionDialog. They are passed on and cleared in OnResumeFragments.
        /// </summary>
        private List<ListViewSheetItem> _pendingItemSelectionDialogItems = null;
        private string _pendingItemSelectionDialogBarcode = null;
        private bool _pendingItemSelectionDialog = false;
        /// <summary>
        /// Blocks a second item selection dialog while one is open. OnItemSelectionDialogDismissed
        /// clears it.
        /// </summary>
        private bool _itemSelectionDialogIsActive = false;

        private CoordinatorLayout _parentCoordinatorLayout;
        private BarcodeIntentReceiver _barcodeIntentReceiver;
        /// <summary>
        /// Item id taken from the launching intent. OnResumeFragments hands it to the presenter
        /// once and then clears it.
        /// </summary>
        private string _selectedItemId;
        private IObservationOverviewPresenter _presenter;
        private BluetoothDeviceServiceBroadcastReceiver _bluetoothDeviceReceiver;
        /// <summary>
        /// Created anew by each SetItems call. The insert, remove and selection methods work on
        /// whichever adapter is current.
        /// </summary>
        private ListViewSheetItemRecyclerViewAdapter _itemsRecyclerAdapter;
        private AndroidPictureUtility _pictureUtility;

        private ItemInfoFooterHelper _itemInfoFooterHelper;
        private ImageButton _footerSettingsButton;
        private RelativeLayout _footer;

        /// <summary>
        /// Runs base.OnCreate first, which must leave the presenters in place, then sets up the
        /// picture utility, the initial selection, the snackbar parent, the presenter callbacks and
        /// the footer views. The order matters because the presenter callbacks may use the
        /// PictureUtility property and the coordinator layout.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Created before the presenter's OnCreate callback so PictureUtility is not null if
            // the presenter needs it.
            CreatePictureUtility();

            // only set selected Item id if available. Otherwise, it will set to null.
            var extraSelectedItemId = Intent.GetStringExtra(ParameterSelectedItemId);
            // A missing or empty extra leaves the field as it is, which is null on a new instance.
            // The presenter then gets null on the first resume.
            if (!string.IsNullOrEmpty(extraSelectedItemId))
            {
                _selectedItemId = extraSelectedItemId;
            }

            // Parent view for the snackbars shown by ShowBluetoothErrorMessage.
            _parentCoordinatorLayout = FindViewById<CoordinatorLayout>(Resource.Id.coordinatorParent);
            ObservationOverviewPresenter.OnCreateObservationOverviewView(this);

            ItemInfoFooterPresenter.OnCreateItemInfoFooterView(this);

            // The footer container whose visibility ToggleItemInfoFooter switches between Visible
            // and Gone.
            _footer = FindViewById<RelativeLayout>(Resource.Id.llItemInfoFooter);

            var rv = FindViewById<RecyclerView>(Resource.Id.rvFooterItems);
            
            // The helper fills the footer RecyclerView when UpdateItemInfoFooterInView is called.
            _itemInfoFooterHelper = new ItemInfoFooterHelper(this, rv);

            _footerSettingsButton = FindViewById<ImageButton>(Resource.Id.btnFooterSettings);
            // OnDestroy removes this handler again.
            _footerSettingsButton.Click += FooterSettingsButtonClick;
        }

        /// <summary>
        /// Creates the presenters. OnCreate relies on them existing once base.OnCreate returns.
        /// </summary>
        protected override void InitializeDuringOnCreate()
        {
            CreateObservationPresenter();
        }

        private void CreateObservationPresenter()
        {
            var currentContext = ObservationApiContextManager.Instance.GetDefaultContext();
            // Without a default context the activity cannot work, so it stops with an exception
            // instead of leaving the presenters null.
            if (currentContext == null)
            {
                throw new ApplicationException(string.Format("Unable to create presenter. No default context found"));
            }

            _presenter = currentContext.CreateObservationOverviewPresenter();
            ItemInfoFooterPresenter = currentContext.CreateItemInfoFooterPresenter();
        }

        /// <summary>
        /// Asks the presenter to jump to the next item that matches the search box text, then hides
        /// the soft keyboard for the focused window so the result is visible.
        /// </summary>
        protected override void FindNext()
        {
            ObservationOverviewPresenter.JumpToNextMatch(this, _searchBox.Text);
            var inputManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputManager.HideSoftInputFromWindow(Window.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }

        protected override void BtnFindOnClick(object sender, EventArgs eventArgs)
        {
            FindNext();
        }

        /// <summary>
        /// Builds the menu in three steps: the base entries, the shared observation menu (the true
        /// argument marks the overview variant), then two entries added in code.
        /// InvalidateOptionsMenu is called elsewhere after selection, pin and Bluetooth changes so
        /// this runs again with current state.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            #region Observation menu (Sync, back, context etc.)

            ObservationMenuBuilder.CreateObservationMenu(
                true,
                menu,
                ObservationOverviewPresenter
            );

            #endregion

            // The word for an item comes from the context's translator, so the menu labels use the
            // same term as the rest of the sheet.
            var item = ObservationApiContextManager.Instance.GetDefaultContext()
                .Translator.Translate(TranslatorConstants.Item);

            // Hide or show NavigationView
            menu.Add(0,
                MenuItemIdHideNavigationView,
                99,
                "Show/hide " + item + " info header").SetShowAsAction(ShowAsAction.Never);

            // An empty or null pinned id gives "Pin" with PinIcon. For example, with pinned id
            // "A12" the entry reads "Unpin" plus the translated word and shows UnpinIcon.
            var pinItemInListText = string.IsNullOrEmpty(_presenter.CurrentlyPinnedItemId) ? "Pin " + item : "Unpin " + item;
            var pinMenuItemResourceId =
                string.IsNullOrEmpty(_presenter.CurrentlyPinnedItemId) ? Resource.Drawable.PinIcon : Resource.Drawable.UnpinIcon;
            // Order value 14 places the pin entry among the action items. IfRoom lets it appear in
            // the action bar, while the header toggle above uses order 99 and Never, so it stays
            // in the overflow menu.
            var pinMenuItem = menu.Add(0, MenuItemIdPin, 14, pinItemInListText);

            pinMenuItem.SetIcon(pinMenuItemResourceId);
            pinMenuItem.SetShowAsAction(ShowAsAction.IfRoom);

            return true;
        }

        /// <summary>
        /// Each handled id calls the presenter or a local method and returns true. Ids not listed
        /// go to the base implementation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Base Observation Menu
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
                case Resource.Id.menu_context_information:
                    ObservationOverviewPresenter.OnContextInformationClicked(this);
                    return true;
                case Resource.Id.menu_info:
                    ObservationOverviewPresenter.OnShowItemInfoClicked(this);
                    return true;

                // IHasItemContextMenuView
                case Resource.Id.menu_item_add:
                    ObservationOverviewPresenter.OnAddItemClicked(this);
                    return true;
                case Resource.Id.menu_item_edit:
                    ObservationOverviewPresenter.OnEditItemClicked(this);
                    return true;
                case Resource.Id.menu_item_delete:
                    ObservationOverviewPresenter.OnDeleteItemClicked(this);
                    return true;

                // IHasSubitemContextMenuView
                case Resource.Id.menu_add_subitem:
                    ObservationOverviewPresenter.OnAddSubitemClicked(this);
                    return true;
                case Resource.Id.menu_edit_subitem:
                    ObservationOverviewPresenter.OnEditSubitemClicked(this);
                    return true;
                case Resource.Id.menu_delete_subitem:
                    ObservationOverviewPresenter.OnDeleteSubitemClicked(this);
                    return true;

                // IHasBluetoothDeviceSelectorOptionView
                case Resource.Id.menu_scanner_connect:
                    ObservationOverviewPresenter.OnSelectBluetoothDeviceClicked(this);
                    return true;
                case Resource.Id.menu_scanner_reconnect:
                    ObservationOverviewPresenter.OnConnectBluetoothDeviceClicked(this);
                    return true;

                // Barcode scan
                case Resource.Id.menu_clear_focus_target:
                    // Run in background task so it doesnt freeze up.
                    Task.Run(() => ScanForNavigation());
                    return true;

                case Resource.Id.menu_search_scan:
                    // This menu id opens the sheet details editor through the presenter, which
                    // then calls OpenEditSheetDialog.
                    ObservationOverviewPresenter.OnEditSheetClicked();
                    return true;

                case MenuItemIdHideNavigationView:
                    ToggleNavigationViewVisibility();
                    return true;

                case MenuItemIdPin:
                    // The presenter switches the pin. The Pin or Unpin label follows its
                    // CurrentlyPinnedItemId the next time the menu is built.
                    _presenter.OnPinButtonClicked();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Initializes the ZXing scanner with the Application before creating it, then awaits a
        /// camera scan. A null result, as when no barcode was read, ends the method without
        /// navigating.
        /// </summary>
        public async Task ScanForNavigation()
        {
            MobileBarcodeScanner.Initialize(Application);
            var scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan();
            if (result == null) return;

            // The trimmed text goes to the presenter on the UI thread, because jumping to a match
            // changes views.
            RunOnUiThread(() =>
            {
                ObservationOverviewPresenter.JumpToBarcodeMatch(result.Text.Trim());
            });
        }

        /// <summary>
        /// Opens the context information screen. Its result code has no branch in OnActivityResult.
        /// </summary>
        public void OpenContextInformationForCurrentItem(object sender)
        {
            var intent = ContextInformationActivity.NewInstance(this);
            StartActivityForResult(intent, RequestCodeContextInformationView);
        }

        /// <summary>
        /// Starts ItemInfoActivity for the given item without expecting a result.
        /// </summary>
        public void OpenItemInfoDialog(string contextId, string itemId)
        {
            var openItemInfoIntent = ItemInfoActivity.CreateIntent(this, itemId);
            StartActivity(openItemInfoIntent);
        }

        public override void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
        {
            ObservationOverviewPresenter.RefreshValuesForObservationOverviewValuesView(view);
        }

        /// <summary>
        /// Called by the presenter after it has inserted an item, possibly from a background
        /// thread, so all work runs on the UI thread. The selection moves down when the insert is
        /// at or before it: selected 5 with an insert at 3 or 5 becomes 6, and an insert at 7
        /// leaves 5.
        /// </summary>
        void IDynamicListViewSheetItemView.NotifyItemInserted(List<ListViewSheetItem> items, int index, Action onAfterInsertedAction)
        {
            RunOnUiThread(() =>
            {
                _selectedItemIndex += _selectedItemIndex < index ? 0 : 1;
                // The adapter takes the new list first, then gets a single-row insert notice, so
                // only that row is added rather than the whole list rebound.
                _itemsRecyclerAdapter.SetSheetItems(items, false);
                _itemsRecyclerAdapter.NotifyItemInserted(index);

                RefreshAllValueViews();
                // After the value views are refreshed, the pager fragment selects the inserted
                // index, and only then does the caller's follow-up action run.
                CurrentViewPagerFragment.SetSelectedItem(index);

                onAfterInsertedAction();
            });
        }

        /// <summary>
        /// A null itemCount does nothing. Otherwise the range starting at index is rebound and the
        /// value views are refreshed, for example index 4 with count 2 updates rows 4 and 5.
        /// </summary>
        void IDynamicListViewSheetItemView.NotifyItemsChanged(int index, int? itemCount)
        {
            RunOnUiThread(() =>
            {
                if (itemCount.HasValue)
                {
                    _itemsRecyclerAdapter.NotifyItemRangeChanged(index, itemCount.Value);
                    RefreshAllValueViews();
                }
            });
        }

        /// <summary>
        /// Works like the insert case on the UI thread. The selection moves up when the removed row
        /// is at or before it: selected 5 with a removal at 3 or 5 becomes 4, and a removal at 7
        /// leaves 5.
        /// </summary>
        void IDynamicListViewSheetItemView.NotifyItemRemoved(List<ListViewSheetItem> items, int index, Action onAfterRemovedAction)
        {
            RunOnUiThread(() =>
            {
                _selectedItemIndex -= _selectedItemIndex < index ? 0 : 1;
                _itemsRecyclerAdapter.SetSheetItems(items, false);
                _itemsRecyclerAdapter.NotifyItemRemoved(index);

                RefreshAllValueViews();

                onAfterRemovedAction();
            });
        }

        /// <summary>
        /// Finds the presenter's selected item in its refined list. An index below zero means
        /// refinement hid the selected item, which this method treats as an error and throws.
        /// Otherwise the list is rebuilt through OnRefineItemsFinished with no follow-up action.
        /// </summary>
        void IDynamicListViewSheetItemView.NotifyItemRefinementChanged()
        {
            var newSelectedItemIndex = ObservationOverviewPresenter.RefinedListViewSheetItems.IndexOf(
                ObservationOverviewPresenter.SelectedListViewSheetItem);

            if (newSelectedItemIndex < 0)
            {
                throw new ApplicationException("selected 'list view sheet item' not found in 'refined list view sheet item'-list");
            }

            OnRefineItemsFinished(ObservationOverviewPresenter.RefinedListViewSheetItems, newSelectedItemIndex, false, null);
        }

        /// <summary>
        /// BluetoothHelper checks that Bluetooth is on before the selector is shown.
        /// OnActivityResult handles BluetoothHelper.RequestEnableBluetooth: it shows the selector
        /// on Ok and an error snackbar otherwise.
        /// </summary>
        public void OpenBluetoothDeviceSelectorDialog()
        {
            BluetoothHelper.CheckBluetoothEnabled(this, ShowBluetoothSelectorDialog);
        }

        public void OnBluetoothDeviceSelectorDialogDeviceSelected()
        {
            ObservationOverviewPresenter.ConnectBluetoothScanner();
        }

        /// <summary>
        /// Works only while bound to the Bluetooth service. It disconnects the device if one is
        /// connected, then unbinds and clears both the flag and the connection so the activity
        /// counts as unbound afterwards.
        /// </summary>
        public void DisconnectDevice()
        {
            if (IsBoundToBluetoothService)
            {
                if (IsConnected)
                {
                    BluetoothDeviceServiceBinder.GetBluetoothDeviceService().DisconnectDevice();
                }
                UnbindService(_bluetoothServiceConnection);
                IsBoundToBluetoothService = false;
                _bluetoothServiceConnection = null;
            }
        }

        /// <summary>
        /// Deferred while the state is saved and shown again from OnResumeFragments. The currently
        /// connected device, as given by the presenter, is passed to the dialog.
        /// </summary>
        private void ShowBluetoothSelectorDialog()
        {
            if (_isStateAlreadySaved)
            {
                _pendingBluetoothDeviceSelectorDialog = true;
                return;
            }

            var connectedDevice = ObservationOverviewPresenter.GetConnectedBluetoothDevice();
            var dialog = BluetoothDeviceSelectorDialogFragment.GetInstance(connectedDevice);
            dialog.Show(SupportFragmentManager, TagBluetoothDeviceSelectorDialog);
        }

        /// <summary>
        /// May be called from any thread. The snackbar is attached to the coordinator layout, and
        /// the action text and callback are optional.
        /// </summary>
        public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null)
        {
            RunOnUiThread(() =>
            {
                var snackbar = SnackbarFactory.MakeSnackbar(_parentCoordinatorLayout, message, actionText, buttonAction);
                snackbar.Show();
            });
        }

        #region IRefinableView

        /// <summary>
        /// The presenter is prepared before SelectPropertiesActivity starts. An Ok result is
        /// handled like a refine result, through OnRefineCompleted.
        /// </summary>
        protected override void BtnSelectPropertiesOnClick(object sender, EventArgs e)
        {
            ObservationOverviewPresenter.PrepareOpenRefineDialog();
            var intent = SelectPropertiesActivity.CreateIntent(this, true);
            StartActivityForResult(intent, RequestCodeSelectProperties);
        }

        /// <summary>
        /// The presenter decides whether to open the dialog and calls back OpenRefineDialog when it
        /// does.
        /// </summary>
        protected override void BtnRefineOnClick(object sender, EventArgs eventArgs)
        {
            ObservationOverviewPresenter.OpenRefineDialog(this);
        }

        /// <summary>
        /// StartActivityForResult does not run the child screen at once, so preparing the presenter
        /// right afterwards still happens before the filter screen returns. An Ok result leads to
        /// OnRefineCompleted.
        /// </summary>
        protected override void BtnFilterOnClick(object sender, EventArgs eventArgs)
        {
            var intent = RefineFilterActivity.CreateIntent(this, false);
            StartActivityForResult(intent, RequestCodeFilterItems);

            ObservationOverviewPresenter.PrepareOpenRefineDialog();
        }

        public void OpenRefineDialog()
        {
            var refineSortIntent = RefineSortActivity.CreateIntent(this);
            StartActivityForResult(refineSortIntent, RequestCodeRefine);
        }

        public void SetSearchHint(string hintText)
        {
            _searchBox.Hint = hintText;
        }

        #endregion

        /// <summary>
        /// The utility keeps only a weak reference to this activity, so the activity can be
        /// collected even if the utility lives longer. OnResumeFragments points the utility at the
        /// current instance.
        /// </summary>
        private void CreatePictureUtility()
        {
            _pictureUtility = new AndroidPictureUtility(this, new WeakReference<IHasObservationPresenter>(this));
        }

        /// <summary>
        /// The saved-state flag is set first so any dialog request from now on is deferred. Both
        /// receivers are unregistered and set to null, which makes OnResumeFragments create and
        /// register fresh ones. The presenter is told last, after base.OnPause.
        /// </summary>
        protected override void OnPause()
        {
            Log.Debug((m) => m("OnPause"));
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
            GCHelper.CollectOnNougat();
            base.OnPause();

            ObservationOverviewPresenter.OnPauseObservationOverviewView(this);
        }

        /// <summary>
        /// Fragment transactions are allowed again here, so this is where deferred dialogs are
        /// shown. Picture utility, menu, presenter and footer are refreshed first, and then the
        /// receivers are registered again.
        /// </summary>
        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();
            _pictureUtility.UpdateActivity(this);

            InvalidateOptionsMenu();

            // The intent's item id is copied and cleared, so only the first resume selects it.
            // Later resumes pass null and keep whatever selection the presenter has.
            var selectedItemId = _selectedItemId;
            _selectedItemId = null;
            ObservationOverviewPresenter.OnResumeObservationOverviewView(this, selectedItemId);

            ItemInfoFooterPresenter.OnResumeItemInfoFooterView(this);
            // The footer is updated without rebuilding its property list, then its visibility is
            // applied from the presenter's setting.
            UpdateItemInfoFooter(false);

            ToggleItemInfoFooter();

            // Must be cleared before the replays below, or ShowItemSelectionDialog and
            // ShowBluetoothSelectorDialog would defer themselves again.
            _isStateAlreadySaved = false;

            // Shows the stored dialog with its stored items and barcode, then clears all three
            // pending fields.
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

            // Listens for the presenter's barcode broadcast action and reads the barcode from the
            // extra the presenter names. OnIntentBarcodeReceived passes each barcode to the
            // presenter on the UI thread.
            if (_barcodeIntentReceiver == null)
            {
                _barcodeIntentReceiver = new BarcodeIntentReceiver(ObservationOverviewPresenter.BarcodeScanIntentExtraBarcode);
                _barcodeIntentReceiver.OnBarcodeReceived += OnIntentBarcodeReceived;
                RegisterReceiver(_barcodeIntentReceiver, new IntentFilter(ObservationOverviewPresenter.BarcodeScanIntentAction));
            }

            // Bluetooth service events arrive as local broadcasts under the fixed action string
            // below, which has to match the one the service sends. The four events are mapped to
            // the presenter handlers in this class.
            if (_bluetoothDeviceReceiver == null)
            {
                _bluetoothDeviceReceiver = new BluetoothDeviceServiceBroadcastReceiver();
                _bluetoothDeviceReceiver.Connected += OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed += OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected += OnBluetoothDeviceDisconnected;
                _bluetoothDeviceReceiver.ValueScanned += OnBluetoothDeviceValueScanned;
                LocalBroadcastManager.GetInstance(this).RegisterReceiver(_bluetoothDeviceReceiver, new IntentFilter("com.norvevia.observationapi.BluetoothDeviceService.BluetoothBroadcasts"));
            }
        }

        /// <summary>
        /// While the state is saved, the request is stored for OnResumeFragments, and a later call
        /// overwrites an earlier pending one. If a dialog is already open, further calls are
        /// dropped, not queued.
        /// </summary>
        public void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode)
        {
            if (_isStateAlreadySaved)
            {
                _pendingItemSelectionDialog = true;
                _pendingItemSelectionDialogItems = items;
                _pendingItemSelectionDialogBarcode = barcode;
                return;
            }
            if (!_itemSelectionDialogIsActive)
            {
                var dialog = ItemSelectionDialogFragment.GetInstance(items, barcode);
                dialog.Show(SupportFragmentManager, TagItemSelectionDialog);
                _itemSelectionDialogIsActive = true;
            }
        }

        public void OnItemSelectionDialogDismissed()
        {
            _itemSelectionDialogIsActive = false;
        }

        /// <summary>
        /// Branches are tested in order and the first one that matches handles the result. Requests
        /// not handled here, and results that are not Ok for branches that require Ok, reach the
        /// base implementation at the end.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == AndroidPictureUtility.DispatchTakePictureIntentActionCode)
            {
                // Picture processing runs in the background with the result code, so the utility
                // can react to a cancelled capture. The presenter is told in the post-execute
                // step.
                this.RunInBackground(
                    null,
                    () =>
                    {
                        ((AndroidPictureUtility)PictureUtility).OnAndroidPictureTaken(resultCode);
                        return true;
                    },
                    (result) =>
                    {
                        ObservationPresenterBase.OnAfterPictureTaken();
                    });
            }
            else if (requestCode == AndroidPictureUtility.DispatchChoosePictureIntentActionCode)
            {
                this.RunInBackground(
                    null,
                    () =>
                    {
                        ((AndroidPictureUtility)PictureUtility).OnAndroidPictureSelected(resultCode, data);
                        return true;
                    },
                    (result) =>
                    {
                        ObservationPresenterBase.OnAfterPictureTaken();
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
                // Only a returned intent whose action is ActionDeletePhoto deletes a photo. A null
                // intent, for example when the user simply leaves the photo screen, changes
                // nothing.
                if (data != null && data.Action == PropertyAdditionalPhotos.ActionDeletePhoto)
                {
                    var deletedPhotoId = data.GetStringExtra(PropertyAdditionalPhotos.ExtrasPhotoId);
                    ObservationOverviewPresenter.DeletePhoto(null, PictureUtility, deletedPhotoId);
                }
            }
            else if (requestCode == RequestCodeEditSheet && resultCode == Result.Ok)
            {
                // forceReload makes the presenter read the edited sheet name and description
                // again.
                ObservationOverviewPresenter.UpdateSheetDisplayNameAndDescription(forceReload: true);
            }
            else if ((requestCode == RequestCodeRefine || requestCode == RequestCodeSelectProperties) && resultCode == Result.Ok)
            {
                ObservationOverviewPresenter.OnRefineCompleted(this);
            }
            else if ((requestCode == RequestCodeAddItem || requestCode == RequestCodeAddSubItem) && resultCode == Result.Ok)
            {
                ProcessAddItemActivityResult(data);
            }
            else if (requestCode == RequestCodeFilterItems && resultCode == Result.Ok)
            {
                // it doesnt matter if it's settings or filters, just refresh the list
                ObservationOverviewPresenter.OnRefineCompleted(this);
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

        /// <summary>
        /// Called only for Ok results from the add item and add subitem screens, so the intent is
        /// expected to be present. A missing index gives 0 and a missing count gives -1, which
        /// becomes null: a count extra of 3 passes 3, no extra passes null.
        /// </summary>
        private void ProcessAddItemActivityResult(Intent data)
        {
            var itemId = data.GetStringExtra(AddItemActivity.ResultItemId);
            int itemIndex = data.GetIntExtra(AddItemActivity.ResultItemIndex, 0);

            var itemCount = data.GetIntExtra(AddItemActivity.ResultItemCount, -1);

            // A missing type counts as New. Types other than New and Updated are ignored.
            var type = (ListViewSheetItemActionResult.ResultType)data.GetIntExtra(AddItemActivity.ResultType, (int)ListViewSheetItemActionResult.ResultType.New);

            if (type == ListViewSheetItemActionResult.ResultType.New)
            {
                _presenter.OnAfterItemAdded(itemId, itemIndex, itemCount == -1 ? (int?)null : itemCount);
            }
            else if (type == ListViewSheetItemActionResult.ResultType.Updated)
            {
                _presenter.OnAfterItemUpdated(itemId, itemIndex, itemCount == -1 ? (int?)null : itemCount);
            }
        }

        /// <summary>
        /// Null when there is no current pager fragment or no property dialog is open in it.
        /// </summary>
        private IPropertyPhotoView GetCurrentPropertyPhotoView()
        {
            return CurrentViewPagerFragment?.PropertyDialogFragment?.PropertyPhotoView;
        }

        /// <summary>
        /// Same null chain as GetCurrentPropertyPhotoView, ending at the dialog's value container.
        /// </summary>
        private ValueContainerViewBase GetCurrentPropertyValueView()
        {
            return CurrentViewPagerFragment?.PropertyDialogFragment?.ValueContainerView;
        }

        #region Static Methods

        /// <summary>
        /// Builds the launch intent with the sheet id under the base class key and the optional
        /// item to select. A null or empty item id leaves the selection to the presenter.
        /// </summary>
        public static Intent NewInstance(Context context, string sheetId, string selectedItemId)
        {
            var openObsrvationOverviewIntent = new Intent(context, typeof(ObservationOverviewActivity));
            openObsrvationOverviewIntent.PutExtra(ParameterSheetId, sheetId);
            openObsrvationOverviewIntent.PutExtra(ParameterSelectedItemId, selectedItemId);

            return openObsrvationOverviewIntent;
        }
        #endregion

        /// <summary>
        /// The presenters are told first. Then the event handlers are removed from the receivers,
        /// the footer button and the current adapter. OnPause already unregisters and clears both
        /// receivers, so those two blocks act only on receivers still held at this point.
        /// </summary>
        protected override void OnDestroy()
        {
            ObservationOverviewPresenter.OnDestroyObservationOverviewView(this);
            ItemInfoFooterPresenter.OnDestroyItemInfoFooterView();

            if (_barcodeIntentReceiver != null)
            {
                _barcodeIntentReceiver.OnBarcodeReceived -= OnIntentBarcodeReceived;
            }
            if (_bluetoothDeviceReceiver != null)
            {
                _bluetoothDeviceReceiver.Connected -= OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed -= OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected -= OnBluetoothDeviceDisconnected;
                _bluetoothDeviceReceiver.ValueScanned -= OnBluetoothDeviceValueScanned;
            }

            if (_footerSettingsButton != null)
            {
                _footerSettingsButton.Click -= FooterSettingsButtonClick;
            }

            if (_itemsRecyclerAdapter != null)
            {
                _itemsRecyclerAdapter.ListViewSheetItemClicked -= OnRecyclerAdapterListViewSheetItemClicked;
            }

            base.OnDestroy();
        }

        #region IObservationOverviewView

        /// <summary>
        /// Shown on the UI thread and not cancelable, so the user must press OK. The OK button does
        /// nothing beyond closing the dialog.
        /// </summary>
        public void ShowMessageToUser(string title, string message)
        {
            RunOnUiThread(
                () =>
                {
                    new AlertDialog.Builder(this)
                        .SetTitle(title)
                        .SetMessage(message)
                        .SetCancelable(false)
                        .SetPositiveButton("OK", (sender, args) => { })
                        .Create().Show();
                });

        }

        /// <summary>
        /// Same dialog as above, but OK also runs positiveButtonAction.
        /// </summary>
        public void ShowMessageToUser(string title, string message, Action positiveButtonAction)
        {
            RunOnUiThread(
                () =>
                {
                    new AlertDialog.Builder(this)
                        .SetTitle(title)
                        .SetMessage(message)
                        .SetCancelable(false)
                        .SetPositiveButton("OK", (sender, args) => { positiveButtonAction(); })
                        .Create().Show();
                });
        }

        /// <summary>
        /// Not wrapped in RunOnUiThread, so callers must already be on the UI thread. Only the
        /// positive button runs an action.
        /// </summary>
        public void ShowMessageDialog(string title, string message, string positiveButtonText, string negativeButtonText, Action positiveButtonAction)
        {
            new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(positiveButtonText, (sender, args) => { positiveButtonAction(); })
                .SetNegativeButton(negativeButtonText, (s, a) => { })
                .Create().Show();
        }

        /// <summary>
        /// An indeterminate, non-cancelable spinner titled with the translated items word. It is
        /// shown at once and returned wrapped in SortingItemsDialog for the caller to manage.
        /// Callers must be on the UI thread.
        /// </summary>
        public ISortingItemsDialog ShowSortingItemsDialog()
        {
            ObservationApiContext currentContext = ObservationApiContextManager.Instance.GetDefaultContext();
            var dialog = new ProgressDialog(this);
            dialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            dialog.SetTitle("Sorting " + currentContext.Translator.Translate(TranslatorConstants.Items));
            dialog.SetMessage("Please wait...");
            dialog.Indeterminate = true;
            dialog.SetCancelable(false);
            dialog.Show();
            return new SortingItemsDialog(dialog);
        }

        /// <summary>
        /// Each call creates a new adapter, attaches the click handler and sets the adapter on the
        /// list, then marks the selection and runs the base completion step with the same index.
        /// </summary>
        public void SetItems(List<ListViewSheetItem> items, int selectedItemIndex)
        {
            _itemsRecyclerAdapter = new ListViewSheetItemRecyclerViewAdapter(items, ObservationOverviewPresenter, this, false);
            _itemsRecyclerAdapter.ListViewSheetItemClicked += OnRecyclerAdapterListViewSheetItemClicked;

            _recyclerView.SetAdapter(_itemsRecyclerAdapter);

            SetSelectedItemIndexInItemsList(selectedItemIndex);

            AfterSetItemsFinished(selectedItemIndex);
        }

        public void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed)
        {
            var intent = FullscreenPhotoActivity.CreateIntent(this, photoId, photoPath, deleteAllowed);
            StartActivityForResult(intent, RequestCodeFullscreenPhoto);
        }

        /// <summary>
        /// Runs on the UI thread. In order it replaces the items and selection, broadcasts that
        /// sorting finished, scrolls to the top, schedules loading of the visible values, and
        /// finally runs the optional callback.
        /// </summary>
        public void OnRefineItemsFinished(List<ListViewSheetItem> sortedListViewSheetItems, int selectedItemIndex, bool propertiesHaveBeenRefreshed, Action afterRefineAction)
        {
            RunOnUiThread(() =>
            {
                UpdateItems(sortedListViewSheetItems, selectedItemIndex);
                SendSortingItemsFinishedBroadcast(selectedItemIndex);

                ScrollToTop();
                LoadPropertyValuesForVisibleItemsDelayed();

                GCHelper.CollectOnNougat();
                afterRefineAction?.Invoke();
            });
        }

        /// <summary>
        /// Tints the refine button with defaults_active when active and main_button_color
        /// otherwise. A layout without the button is skipped.
        /// </summary>
        public void SetRefineButtonActive(bool isActive)
        {
            RunOnUiThread(() =>
            {
                var refineButton = FindViewById<ImageButton>(Resource.Id.btnRefine);
                if (refineButton != null)
                {
                    Color color = new Color(ContextCompat.GetColor(this, Resource.Color.main_button_color));
                    if (isActive)
                    {
                        color = new Color(ContextCompat.GetColor(this, Resource.Color.defaults_active));
                    }
                    refineButton.SetColorFilter(color);
                }
            });
        }
        #endregion

        private void UpdateItems(List<ListViewSheetItem> listViewSheetItems, int selectedItemIndex)
        {
            // Unlike the insert and remove paths, this passes true to SetSheetItems when the whole
            // list is replaced.
            _itemsRecyclerAdapter.SetSheetItems(listViewSheetItems, true);
            SetSelectedItemIndexInItemsList(selectedItemIndex);
        }

        /// <summary>
        /// Clicks without an item are ignored. The presenter selects the item by id, and the menu
        /// is rebuilt so its entries match the new selection.
        /// </summary>
        private void OnRecyclerAdapterListViewSheetItemClicked(ListViewSheetItem item, int position)
        {
            if (item == null) return;

            ObservationOverviewPresenter.SetSelectedListViewSheetItemForOverview(item.Item.ItemId);
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Both the old and the new row are rebound so the highlight moves. Going from 2 to 6
        /// rebinds rows 2 and 6, and the same index twice rebinds one row twice.
        /// </summary>
        protected override void SetSelectedItemIndexInItemsList(int itemIndex)
        {
            var previosSelectedItem = _selectedItemIndex;
            _selectedItemIndex = itemIndex;
            _itemsRecyclerAdapter.SelectedItemIndex = itemIndex;
            _itemsRecyclerAdapter.NotifyItemChanged(previosSelectedItem);
            _itemsRecyclerAdapter.NotifyItemChanged(_selectedItemIndex);
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// The first and last visible positions come from the layout manager and go to the
        /// presenter as a range. A RecyclerView layout manager reports -1 for both when no row is
        /// visible.
        /// </summary>
        protected override void LoadPropertyValuesForVisibleItems()
        {
            var firstVisisbleItemPosition = _recylerViewLayoutManager.FindFirstVisibleItemPosition();
            var lastVisibleItemPosition = _recylerViewLayoutManager.FindLastVisibleItemPosition();

            Log.Debug((m) => m("Scroll state changed to idle - [first {0} - last {1}]", firstVisisbleItemPosition, lastVisibleItemPosition));

            // Don't use the getChildCount. Because of the recycling of item views they should not be relied on.

            ObservationOverviewPresenter.LoadPropertyValuesForItemRange(this, firstVisisbleItemPosition, lastVisibleItemPosition);
        }

        #region IHasItemContextMenuView

        /// <summary>
        /// The new item comes back through RequestCodeAddItem and ProcessAddItemActivityResult.
        /// </summary>
        void IHasItemContextMenuView.OpenAddItemDialog(Trial trial, Item item)
        {
            var intent = AddItemActivity.CreateIntent(this, trial, item);
            StartActivityForResult(intent, RequestCodeAddItem);
        }

        /// <summary>
        /// Only the positive button deletes, through the presenter. The negative button just closes
        /// the dialog.
        /// </summary>
        void IHasItemContextMenuView.ShowConfirmDeleteItemDialog(string title, string message, string positiveButtonText, string negativeButtonText)
        {
            new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveButtonText, (sender, args) => { ObservationOverviewPresenter.DeleteItem(this); })
                .SetNegativeButton(negativeButtonText, (sender, args) => { })
                .Show();
        }
        #endregion

        #region IHasSubitemContextMenuView

        /// <summary>
        /// The subitem result shares ProcessAddItemActivityResult with the item result, through
        /// RequestCodeAddSubItem.
        /// </summary>
        void IHasSubitemContextMenuView.OpenAddSubitemDialog(Item parentItem, Item item)
        {
            var intent = AddSubitemActivity.CreateIntent(this, parentItem, item);
            StartActivityForResult(intent, RequestCodeAddSubItem);
        }

        /// <summary>
        /// Only the positive button deletes the subitem, through the presenter.
        /// </summary>
        void IHasSubitemContextMenuView.ShowConfirmDeleteSubitemDialog(string title, string message, string positiveButtonText, string negativeButtonText)
        {
            new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveButtonText, (sender, args) => { ObservationOverviewPresenter.DeleteSubitem(this); })
                .SetNegativeButton(negativeButtonText, (sender, args) => { })
                .Show();
        }
        #endregion

        public void SetTitleAndSubtitle(string title, string subtitle)
        {
            SupportActionBar.Title = title;
            SupportActionBar.Subtitle = subtitle;
        }

        public void ReopenDialog()
        {
            if (CurrentViewPagerFragment != null)
            {
                CurrentViewPagerFragment.ReopenDialog();
            }
        }

        /// <summary>
        /// The open property dialog is closed before the row at index is refreshed. Nothing happens
        /// without a current pager fragment.
        /// </summary>
        public void RefreshItemAtIndex(int index, string propertyId)
        {
            if (CurrentViewPagerFragment != null)
            {
                CurrentViewPagerFragment.DialogClosed();
                CurrentViewPagerFragment.RefreshItemAtIndex(index);
            }
        }

        /// <summary>
        /// Selects the row, scrolls it into view, schedules loading of the values now visible,
        /// rebuilds the footer property list and refreshes the menu.
        /// </summary>
        public void JumpToItem(int itemIndex)
        {
            SetSelectedRowIndex(itemIndex);
            ScrollToSelectedItem();
            LoadPropertyValuesForVisibleItemsDelayed();

            UpdateItemInfoFooter(refreshPropertyList: true);

            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Keeps three views in step on one index: the list adapter, the navigation header and, if
        /// present, the pager fragment.
        /// </summary>
        public void SetSelectedRowIndex(int itemIndex)
        {
            SetSelectedItemIndexInItemsList(itemIndex);
            _itemNavigationView.SelectedItemChanged();

            if (CurrentViewPagerFragment != null)
            {
                CurrentViewPagerFragment.SetSelectedItem(itemIndex);
            }
        }

        public void ShowItemNotFoundDialog(string title, string message, string buttonText)
        {
            new AlertDialog.Builder(this)
                .SetMessage(message)
                .SetTitle(title)
                .SetPositiveButton(buttonText, (s, e) => { })
                .SetCancelable(false)
                .Show();
        }

        /// <summary>
        /// The wrapper is always started from the UI thread, so callers on any thread can use this.
        /// preExecute may be null, as in OnActivityResult.
        /// </summary>
        public void RunInBackground<TResult>(Action preExecute, Func<TResult> backgroundTask, Action<TResult> postExecute)
        {
            RunOnUiThread(() =>
            {
                AsyncTaskWrapper<TResult>.RunInBackground(
                    preExecute,
                    backgroundTask,
                    postExecute);
            });
        }

        /// <summary>
        /// Same spinner setup as ShowSortingItemsDialog but titled for loading, returned as
        /// LoadingItemsDialog. Callers must be on the UI thread.
        /// </summary>
        public ILoadingItemsDialog ShowLoadingItemsDialog()
        {
            ObservationApiContext currentContext = ObservationApiContextManager.Instance.GetDefaultContext();
            var dialog = new ProgressDialog(this);
            dialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            dialog.SetTitle("Loading " + currentContext.Translator.Translate(TranslatorConstants.Items));
            dialog.SetMessage("Please wait...");
            dialog.Indeterminate = true;
            dialog.SetCancelable(false);
            dialog.Show();
            return new LoadingItemsDialog(dialog);
        }

        public void OnPropertyDialogClosed()
        {
            //Observation activity not needed to implement this
        }

        /// <summary>
        /// Reloads photos only when a property dialog with a photo view is open.
        /// </summary>
        public void RefreshViewsAfterPhotosChangedWhenDialogIsVisisble()
        {
            GetCurrentPropertyPhotoView()?.ReloadPhotos();
        }

        public override string GetPropertyPropertyValueGroupId(string propertyId)
        {
            return ObservationOverviewPresenter.GetPropertyPropertyValueGroupId(propertyId);
        }

        internal override ObservationOverviewItem GetObservationOverviewItemValues(
            IEnumerable<SheetPropertyView> properties,
            ObservationOverviewItem item)
        {
            return ObservationOverviewPresenter.GetObservationOverviewItemValues(properties, item);
        }

        public override void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
        {
            ObservationOverviewPresenter.GetPropertiesAndValuesForObservationOverviewValuesView(view);
        }

        public override ObservationOverviewItem GetPinnedRowOverviewItem()
        {
            return ObservationOverviewPresenter.GetPinnedRowOverviewItem();
        }

        /// <summary>
        /// An Ok result reloads the sheet name and description in OnActivityResult.
        /// </summary>
        public void OpenEditSheetDialog()
        {
            var intent = SheetDetailsActivity.CreateIntent(this, SheetId);
            StartActivityForResult(intent, RequestCodeEditSheet);
        }

        /// <summary>
        /// The scanned value goes to the value view of the open property dialog. With no dialog
        /// open, the value is dropped.
        /// </summary>
        public void OnPropertyValueScanned(string scannedValue)
        {
            GetCurrentPropertyValueView()?.SetScannedValue(scannedValue);
        }

        /// <summary>
        /// Same tinting rule as SetRefineButtonActive, applied to the base filter button if it
        /// exists.
        /// </summary>
        public void SetFilterButtonActive(bool isActive)
        {
            RunOnUiThread(() =>
            {
                if (_btnFilter != null)
                {
                    Color color = new Color(ContextCompat.GetColor(this, Resource.Color.main_button_color));
                    if (isActive)
                    {
                        color = new Color(ContextCompat.GetColor(this, Resource.Color.defaults_active));
                    }
                    _btnFilter.SetColorFilter(color);
                }
            });
        }
        private void BarcodeReceivedFromIntent(string barcode)
        {
            ObservationOverviewPresenter.JumpToBarcodeMatch(barcode);
        }

        /// <summary>
        /// Same tinting rule, applied to the select-properties button if it exists.
        /// </summary>
        public void SetPropertyRefinementButtonActive(bool isActive)
        {
            RunOnUiThread(() =>
            {
                if (_btnSelectProperties != null)
                {
                    Color color = new Color(ContextCompat.GetColor(this, Resource.Color.main_button_color));
                    if (isActive)
                    {
                        color = new Color(ContextCompat.GetColor(this, Resource.Color.defaults_active));
                    }
                    _btnSelectProperties.SetColorFilter(color);
                }
            });
        }

        /// <summary>
        /// Binds the Bluetooth service, then asks the service from the binder to connect to the
        /// given address.
        /// </summary>
        public void ConnectDevice(string macAddress)
        {
            BindBluetoothService();
            BluetoothDeviceServiceBinder.GetBluetoothDeviceService().ConnectDevice(macAddress);
        }

        /// <summary>
        /// The presenter decides whether the last scanner has to be reconnected.
        /// </summary>
        public override void ConnectCurrentDevice()
        {
            ObservationOverviewPresenter.AutoConnectLastBluetoothScannerIfNeeded();
        }

        private void OnBluetoothDeviceConnectedEvent(ObservationBluetoothDevice observationBluetoothDevice)
        {
            ObservationOverviewPresenter.OnBluetoothDeviceConnected(observationBluetoothDevice);
        }

        /// <summary>
        /// Runs on the UI thread. The menu is rebuilt so the connect and reconnect entries match
        /// the new state.
        /// </summary>
        private void OnBluetoothDeviceConnectFailed(ObservationBluetoothDevice device, string message)
        {
            RunOnUiThread(() =>
            {
                ObservationOverviewPresenter.OnBluetoothDeviceConnectFailed(device);
                InvalidateOptionsMenu();
            });
        }

        /// <summary>
        /// Like the connect failure handler: the presenter gets the device and reason, then the
        /// menu is refreshed.
        /// </summary>
        private void OnBluetoothDeviceDisconnected(ObservationBluetoothDevice device, string reason)
        {
            RunOnUiThread(() =>
            {
                ObservationOverviewPresenter.OnBluetoothDeviceDisconnected(device, reason);
                InvalidateOptionsMenu();
            });
        }

        /// <summary>
        /// Only the scanned text goes to the presenter, on the UI thread.
        /// </summary>
        private void OnBluetoothDeviceValueScanned(ObservationBluetoothDevice device, string scannedValue)
        {
            RunOnUiThread(() =>
            {
                ObservationOverviewPresenter.OnBluetoothDeviceValueReceived(scannedValue);
            });
        }

        private void OnIntentBarcodeReceived(string barcode)
        {
            RunOnUiThread(() =>
            {
                ObservationPresenterBase.OnBarcodeReceivedFromIntent(barcode);
            });
        }

        /// <summary>
        /// Xamarin.Essentials needs permission results forwarded to it so its pending permission
        /// requests can complete. The base class is still called afterwards.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public void NavigateToPreviousObservationItem()
        {
            ObservationPresenter.NavigateToPreviousObservationItem();
        }

        public void NavigateToNextObservationItem()
        {
            ObservationPresenter.NavigateToNextObservationItem();
        }

        public override void OnValueViewClicked(string propertyId, string sheetItemId, int rowPosition)
        {
            //Needs no implementation for this activity
        }

        /// <summary>
        /// By default the footer's property list is rebuilt too. OnResumeFragments passes false to
        /// keep it.
        /// </summary>
        public void UpdateItemInfoFooter(bool refreshPropertyList = true)
        {
            ItemInfoFooterPresenter.UpdateItemInfoFooter(this, refreshPropertyList);
        }

        private void FooterSettingsButtonClick(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(ItemInfoFooterSettingsActivity));
            StartActivityForResult(intent, RequestCodeItemInfoFooterSettings);
        }

        /// <summary>
        /// The helper may not exist yet if this is called before OnCreate has created it, in which
        /// case the update is skipped.
        /// </summary>
        public void UpdateItemInfoFooterInView(List<KeyValuePair<string, string>> footerItems)
        {
            RunOnUiThread(() =>
            {
                if (_itemInfoFooterHelper != null)
                {
                    _itemInfoFooterHelper.SetFooterItems(footerItems);
                }
            });
        }

        /// <summary>
        /// The barcode is added in parentheses when present: name "Plot 4" with barcode "B17" gives
        /// "Plot 4 (B17)", and an empty barcode gives the name alone. The item description is the
        /// second value.
        /// </summary>
        public (string, string) ItemNavigationDisplayTexts
        {
            get
            {
                var item = ObservationPresenterBase.SelectedListViewSheetItem.Item;
                var displayName = item.DisplayName;
                if (!string.IsNullOrEmpty(item.Barcode))
                {
                    displayName += " (" + item.Barcode + ")";
                }

                return (displayName, item.Description);
            }
        }

        /// <summary>
        /// The footer presenter's setting decides visibility. Gone also removes the footer from the
        /// layout so the list can use its space.
        /// </summary>
        private void ToggleItemInfoFooter()
        {
            var toggleItemInfo = ItemInfoFooterPresenter.ShowItemInfoFooter();
            if (toggleItemInfo)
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
