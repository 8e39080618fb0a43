/*
 * Runs a landscape screen that shows context-information items in a grid, with the presenter's
 * selected item pinned in a fixed row above it and an optional item-info footer below. Data and
 * decisions go to a context-information presenter and an item-info footer presenter, both built
 * from the default API context in InitializeDuringOnCreate; the activity registers itself as their
 * view in OnCreate and reports resume and destroy to both. Navigation comes from the arrow
 * buttons, camera barcode scans and Bluetooth scanner values, which arrive as local broadcasts.
 * From OnPause until OnResumeFragments, _isStateAlreadySaved makes dialog requests wait in pending
 * fields until the next resume. OnActivityResult routes results from the Bluetooth-enable prompt,
 * fullscreen photos, camera or gallery picks and footer settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.View;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.MutableValueContainers;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.BaseGrid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.Views;
using Xamarin.Essentials;
using ZXing.Mobile;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ContextInformation
{
    [Activity(Label = "Context information", Theme = "@style/ObsApi", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class ContextInformationActivity : BaseGridActivity, IContextInformationView, IHasBluetoothDeviceSelectorOptionView, 
            IHasPictureUtility, IHasObservationPresenter, IItemInfoFooterView, CustomViews.ObservationItemNavigationView.IDelegate,
            EditMutableValueContainerDialogFragment.ICallback, EditMutableValueContainerFragment.ICallback, IItemSelectionDialogDismissListener
    {
        #region Properties

        /// <summary>
        /// Backs both ContextInformationPresenter and ObservationPresenterBase; stays null until
        /// CreateContextInformationPresenter runs.
        /// </summary>
        private IContextInformationPresenter _presenter;
        private const string TagBluetoothDeviceSelectorDialog = "TagBluetoothDeviceSelectorDialog";
        private const string TagItemSelectionDialog = "TagItemSelectionDialog";
        /// <summary>
        /// Set when the Bluetooth selector is requested while state is saved; OnResumeFragments
        /// shows the dialog and clears the flag.
        /// </summary>
        private bool _pendingBluetoothDeviceSelectorDialog;
        /// <summary>
        /// Exists only between OnResumeFragments and OnPause; OnPause nulls it so the next resume
        /// registers a fresh receiver.
        /// </summary>
        private BluetoothDeviceServiceBroadcastReceiver _bluetoothDeviceReceiver;
        /// <summary>
        /// True from OnPause until OnResumeFragments; dialogs requested in this window are
        /// deferred, because committing a fragment transaction after the state has been saved
        /// fails.
        /// </summary>
        private bool _isStateAlreadySaved;

        private CoordinatorLayout _parentCoordinatorLayout;
        private ItemInfoFooterHelper _itemInfoFooterHelper;
        /// <summary>
        /// Request codes tell this screen's own child-activity results apart in OnActivityResult.
        /// </summary>
        private const int RequestCodeFullscreenPhoto = 1323;
        private const int RequestCodeItemInfoFooterSettings = 55892;
        private ImageButton _footerSettingsButton;

	    private RelativeLayout _footer;
        /// <summary>
        /// Items and barcode of a deferred item-selection request; each new deferred request
        /// overwrites the previous one.
        /// </summary>
        private List<ListViewSheetItem> _pendingItemSelectionDialogItems;
        private string _pendingItemSelectionDialogBarcode;
        private bool _pendingItemSelectionDialog;
        /// <summary>
        /// Stops a second selection dialog from stacking on an open one;
        /// OnItemSelectionDialogDismissed resets it.
        /// </summary>
        private bool _itemSelectionDialogIsActive;
        private AndroidPictureUtility _pictureUtility;
        /// <summary>
        /// The property editor currently open, kept so photo reloads and scanned values can reach
        /// it; null once OnPropertyDialogClosed runs.
        /// </summary>
        private EditMutableValueContainerDialogFragment _editMutableValueContainerDialogFragment;

        /// <summary>
        /// Both presenters must exist before they register this view, and the footer views must be
        /// found before ToggleItemInfoFooter reads _footer.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Created first so the picture utility is in place before the presenters register this
            // view.
            CreatePictureUtility();

            // The base grid's search bar is hidden; items are reached by barcode or the navigation
            // arrows instead.
            FindViewById<LinearLayout>(Resource.Id.llSearchBar).Visibility = ViewStates.Gone;

            _parentCoordinatorLayout = FindViewById<CoordinatorLayout>(Resource.Id.coordinatorParent);

            // The arrows call NavigateToPreviousObservationItem and NavigateToNextObservationItem
            // below.
            _itemNavigationView.SetNavigationEnabled(true);
            
            ContextInformationPresenter.OnCreateContextInformationView(this);
            ItemInfoFooterPresenter.OnCreateItemInfoFooterView(this);

	        _footer = FindViewById<RelativeLayout>(Resource.Id.llItemInfoFooter);
            RecyclerView itemList = FindViewById<RecyclerView>(Resource.Id.rvFooterItems);
            // A footer update that arrives before this helper exists is skipped by the null check
            // in UpdateItemInfoFooterInView.
            _itemInfoFooterHelper = new ItemInfoFooterHelper(this, itemList);

            _footerSettingsButton = FindViewById<ImageButton>(Resource.Id.btnFooterSettings);
            _footerSettingsButton.Click += FooterSettingsButtonClick;

	        // Applies the saved footer visibility setting as soon as the view is built.
	        ToggleItemInfoFooter();
        }


        public IItemInfoFooterPresenter ItemInfoFooterPresenter { get; private set; }

        public IContextInformationPresenter ContextInformationPresenter => _presenter;

        public override List<ListViewSheetItem> RefinedListViewSheetItems => null;
        public IPictureUtility PictureUtility => _pictureUtility;

        public override string GetPropertyPropertyValueGroupId(string propertyId)
        {
            return ContextInformationPresenter.GetPropertyPropertyValueGroupId(propertyId);
        }

        internal override ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item)
        {
            return ContextInformationPresenter.GetContextInformationItemValues(properties, item);
        }

        public override IObservationPresenterBase ObservationPresenterBase => _presenter;

        /// <summary>
        /// IHasObservationPresenter is satisfied with null here; the context-information presenter
        /// is reached through ObservationPresenterBase instead.
        /// </summary>
        public IObservationPresenter ObservationPresenter => null;

        /// <summary>
        /// Falls back to 0 if read while the presenter is still null.
        /// </summary>
        protected override int MinPropertyViewWidth => ContextInformationPresenter?.MinimumPropertyViewWidth ?? 0;

        /// <summary>
        /// -1 means no row in the main list counts as selected; the selected item appears in the
        /// pinned row instead.
        /// </summary>
        public override int SelectedItemIndex => -1;

        protected override string[] PropertyIds => ContextInformationPresenter.PropertyIds;

        public override string CurrentlyPinnedItemId => ContextInformationPresenter.CurrentItemId;
        public override int ValueViewLayout => Resource.Layout.ContextInformationItemValueView;
        public override bool SmallerRows => true;


	    public override void
            GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView
                observationOverviewValuesFragment)
        {
            ContextInformationPresenter.GetPropertiesAndValuesForObservationOverviewValuesView(
                observationOverviewValuesFragment);
            // The selection is changed only after the presenter has filled the overview values
            // view.
            ChangeSelectedItem();
        }

        #endregion Properties

        protected override void InitializeDuringOnCreate()
        {
            CreateContextInformationPresenter();
        }

        /// <summary>
        /// Both presenters come from the same default context; with no default context, an
        /// ApplicationException stops creation of the screen.
        /// </summary>
        private void CreateContextInformationPresenter()
        {
            ObservationApiContext apiContext = ObservationApiContextManager.Instance.GetDefaultContext();
            if (apiContext == null)
            {
                throw new ApplicationException("Unable to create presenter. No default context found");
            }
            _presenter = apiContext.CreateContextInformationPresenter();
            ItemInfoFooterPresenter = apiContext.CreateItemInfoFooterPresenter();
        }

        #region Menu

        /// <summary>
        /// The intent carries no extras; the screen gets all its data from the default API context.
        /// </summary>
        public static Intent NewInstance(Context context)
        {
            return new Intent(context, typeof(ContextInformationActivity));
        }

        /// <summary>
        /// Order values 0, 1 and 2 fix the item positions. The menu is rebuilt through
        /// InvalidateOptionsMenu on resume, item selection, connection failure and disconnect, so
        /// the connect item follows the current Bluetooth state.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            IMenuItem itemScanBarcodeForNavigation = menu.Add(0, ObservationMenuBuilder.MenuItemIdCameraScan, 0, "Scan barcode");
            itemScanBarcodeForNavigation.SetIcon(Resource.Drawable.ic_barcode_scan);
            itemScanBarcodeForNavigation.SetShowAsAction(ShowAsAction.IfRoom);

            IMenuItem itemOpenBluetoothDeviceSelection = menu.Add(0, ObservationMenuBuilder.MenuItemSelectDevice, 1, _presenter.OpenBluetoothDeviceSelectorMenuItemText);
            itemOpenBluetoothDeviceSelection.SetShowAsAction(ShowAsAction.Never);

            if (_presenter.ShowConnectMenuItem)
	        {
                // The connect item is added only when the presenter asks for it and the stored MAC
                // address resolves to a device; a null device leaves it out.
                BluetoothDevice device = BluetoothHelper.FindBluetoothDevice(_presenter.SelectedBluetoothScannerMacAddress);
                if (device != null)
                {
                    IMenuItem itemConnect = menu.Add(0, ObservationMenuBuilder.MenuItemConnectLastDevice, 2, _presenter.GetConnectLastDeviceMenuItemText(device.Name));
                    itemConnect.SetShowAsAction(ShowAsAction.Never);
                }
	        }

            return true;
        }

	    public override bool OnOptionsItemSelected(IMenuItem item)
	    {
	        switch (item.ItemId)
	        {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;

                case ObservationMenuBuilder.MenuItemIdCameraScan:
                    // The scan runs off the UI thread; ScanForNavigation posts its result back to
                    // the UI thread itself.
                    Task.Run(() => ScanForNavigation());
                    return true;
                case ObservationMenuBuilder.MenuItemSelectDevice:
                    _presenter.OnSelectBluetoothDeviceClicked(this);
                    return true;
                case ObservationMenuBuilder.MenuItemConnectLastDevice:
                    _presenter.OnConnectBluetoothDeviceClicked(this);
                    return true;
            }
	        return base.OnOptionsItemSelected(item);
	    }

        #endregion

        #region ActivityResult

        /// <summary>
        /// Each handled case returns early, so the base class sees only unknown request codes and
        /// footer-settings results other than Ok.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Result of the prompt to turn Bluetooth on: on Ok the device selector opens;
            // otherwise a snackbar explains why it can't.
            if (requestCode == BluetoothHelper.RequestEnableBluetooth)
            {
                if (resultCode == Result.Ok)
                {
                    ShowBluetoothSelectorDialog();
                }
                else
                {
                    ShowBluetoothErrorMessage("Bluetooth has to be enabled to connect with devices.", null, null);
                }

                return;
            }
            
            if(requestCode == RequestCodeFullscreenPhoto)
            {
                // The fullscreen viewer signals deletion through the intent action and passes the
                // photo id as an extra; any other return, including a null intent, changes
                // nothing.
                if (data != null && data.Action == "ActionDeletePhoto")
                {
                    string photoId = data.GetStringExtra("ExtrasPhotoId");
                    ContextInformationPresenter.DeletePhoto(null, PictureUtility, photoId);
                }
                return;
            }
            if (requestCode == AndroidPictureUtility.DispatchTakePictureIntentActionCode)
            {
                // Processing the captured picture runs in the background, and OnAfterPictureTaken
                // is called in the post-execute step once that work has finished.
                RunInBackground<bool>(null, () =>
                {
                    ((AndroidPictureUtility)PictureUtility).OnAndroidPictureTaken(resultCode);
                    return true;
                }, (result) =>
                {
                    ObservationPresenterBase.OnAfterPictureTaken();
                });

                return;
            }
            if (requestCode == AndroidPictureUtility.DispatchChoosePictureIntentActionCode)
            {
                // Same pattern for a picture chosen from the gallery, which also needs the
                // returned intent.
                RunInBackground<bool>(null, () =>
                {
                    ((AndroidPictureUtility)PictureUtility).OnAndroidPictureSelected(resultCode, data);
                    return true;
                }, (result) =>
                {
                    ObservationPresenterBase.OnAfterPictureTaken();
                });
                return;
            }

	        // A footer-settings result other than Ok falls through to the base class. On Ok the
	        // presenter reloads the settings before visibility is reapplied, because the settings
	        // may have switched the footer on or off.
	        if (requestCode == RequestCodeItemInfoFooterSettings && resultCode == Result.Ok)
	        {
	            ItemInfoFooterPresenter.OnAfterFooterSettingsChanged(this);
	            ToggleItemInfoFooter();
	            return;
	        }

			base.OnActivityResult(requestCode, resultCode, data);
        }

        #endregion ActivityResult


        /// <summary>
        /// Gone, not Invisible, so a hidden footer gives its space back to the grid.
        /// </summary>
        private void ToggleItemInfoFooter()
        {
            if (ItemInfoFooterPresenter.ShowItemInfoFooter())
                _footer.Visibility = ViewStates.Visible;
            else
                _footer.Visibility = ViewStates.Gone;
        }


	    private void CreatePictureUtility()
        {
            // A weak reference keeps the utility from holding this activity alive;
            // OnResumeFragments passes the current instance again through UpdateActivity.
            _pictureUtility = new AndroidPictureUtility(this, new WeakReference<IHasObservationPresenter>(this));
        }

        public async Task ScanForNavigation()
        {
            // The scanner is initialized with the Application before every scan.
            MobileBarcodeScanner.Initialize(Application);

            var scanner = new MobileBarcodeScanner();
            ZXing.Result result = await scanner.Scan();

            // A null result means no code was read, and navigation is skipped.
            if (result == null)
            {
                return;
            }

            RunOnUiThread(() =>
            {
                // The barcode is trimmed before matching, so " 12345\n" is looked up as "12345".
                ContextInformationPresenter.JumpToBarcodeMatch(result.Text.Trim());
            });
        }

        public void SetItems(List<ContextInformationItem> contextInformationItems)
        {
            // Each call builds a new adapter, replacing the whole list rather than updating it.
            var adapter = new ListViewContextItemRecyclerViewAdapter(contextInformationItems, this);
            _recyclerView.SetAdapter(adapter);
        }

        /// <summary>
        /// Makes the fixed-row area visible and fills it with a one-item adapter holding the
        /// presenter's selected item, then returns the presenter's current item for the pinned row.
        /// </summary>
        public override ObservationOverviewItem GetPinnedRowOverviewItem()
        {
            _fixedItemsRecyclerView.Visibility = ViewStates.Visible;
            _dividerFixedItems.Visibility = ViewStates.Visible;

            var listViewSheetItems = new List<ListViewSheetItem>();
            listViewSheetItems.Add(ContextInformationPresenter.SelectedListViewSheetItem);
            var adapterFixedItems = new ListViewSheetItemRecyclerViewAdapter(listViewSheetItems, null, this, true);
            _fixedItemsRecyclerView.SetAdapter(adapterFixedItems);

            return ContextInformationPresenter.GetCurrentItem();
        }

        /// <summary>
        /// The saved-state flag is set before base.OnPause, so dialog requests from now on are
        /// deferred.
        /// </summary>
        protected override void OnPause()
        {
            Log.Debug(m => m(nameof(OnPause)));

            _isStateAlreadySaved = true;

            if (_bluetoothDeviceReceiver != null)
            {
                // Unregistered and nulled so no Bluetooth events are handled while paused; the
                // next resume creates a new receiver.
                LocalBroadcastManager.GetInstance(this).UnregisterReceiver(_bluetoothDeviceReceiver);
                _bluetoothDeviceReceiver = null;
            }

            GCHelper.CollectOnNougat();

            base.OnPause();
        }

        /// <summary>
        /// Fragments are resumed here, so dialogs can be shown again.
        /// </summary>
        protected override void OnResumeFragments()
        {
            base.OnResumeFragments();

            // The picture utility gets the current activity instance on each resume.
            _pictureUtility.UpdateActivity(this);

            InvalidateOptionsMenu();
            // Cleared before the pending dialogs are replayed below; otherwise
            // ShowItemSelectionDialog and ShowBluetoothSelectorDialog would defer them again.
            _isStateAlreadySaved = false;
            ContextInformationPresenter.OnResumeContextInformationView(this);

            ItemInfoFooterPresenter.OnResumeItemInfoFooterView(this);
            // Refreshes footer values without rebuilding its property list, then reapplies
            // visibility.
            UpdateItemInfoFooter(false);
            ToggleItemInfoFooter();

            if (_pendingItemSelectionDialog)
            {
                // The pending fields are cleared only after the dialog has been requested, since
                // the call reads them.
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

            if (_bluetoothDeviceReceiver == null)
            {
                // Scanner events reach the handlers below through this receiver, which listens for
                // the service's local broadcast action.
                _bluetoothDeviceReceiver = new BluetoothDeviceServiceBroadcastReceiver();
                _bluetoothDeviceReceiver.Connected += OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed += OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected += OnBluetoothDeviceDisconnected;
                _bluetoothDeviceReceiver.ValueScanned += OnBluetoothDeviceValueScanned;
                LocalBroadcastManager.GetInstance(this).RegisterReceiver(_bluetoothDeviceReceiver, new IntentFilter("com.norvevia.observationapi.BluetoothDeviceService.BluetoothBroadcasts"));
            }

        }

        /// <summary>
        /// Posts to the UI thread first, so AsyncTaskWrapper is always started from the UI thread,
        /// whatever thread the caller is on.
        /// </summary>
        public void RunInBackground<TResult>(Action preExecute, Func<TResult> backgroundTask, Action<TResult> postExecute)
        {
            RunOnUiThread(() =>
            {
                AsyncTaskWrapper<TResult>.RunInBackground(preExecute, backgroundTask, postExecute);
            });
        }

        #region IBaseGridActivity

        public override void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
        {
            ContextInformationPresenter.RefreshValuesForObservationOverviewValuesView(view);
        }

        /// <summary>
        /// No-ops for this screen: it has no current device to connect, no list selection to set
        /// and no lazy value loading.
        /// </summary>
        public override void ConnectCurrentDevice()
        {
        }

        protected override void SetSelectedItemIndexInItemsList(int itemIndex)
        {
        }

        protected override void LoadPropertyValuesForVisibleItems()
        {
        }

        public void NavigateToPreviousObservationItem()
        {
            ContextInformationPresenter.NavigateToPreviousObservationItem();
        }

        public void NavigateToNextObservationItem()
        {
            ContextInformationPresenter.NavigateToNextObservationItem();
        }

        #endregion

        /// <summary>
        /// Tapping a value opens the property editor. The dialog object is created on every tap,
        /// but it is shown only when no fragment with the editor tag is already present, so a
        /// double tap opens a single editor.
        /// </summary>
        public override void OnValueViewClicked(string propertyId, string sheetItemId, int rowPosition)
        {
            SheetPropertyView property = _presenter.Headers.FirstOrDefault(p => p.PropertyId == propertyId);
            _editMutableValueContainerDialogFragment = EditMutableValueContainerDialogFragment.CreateInstance(propertyId, PhotosEnabled(property));

            if (SupportFragmentManager.FindFragmentByTag("FixedItemPropertyValueEditDialog") == null)
            {
                _editMutableValueContainerDialogFragment.Show(SupportFragmentManager, "FixedItemPropertyValueEditDialog");
                GCHelper.CollectOnNougat();
            }
        }

        /// <summary>
        /// Photos depend on the kind of current item, and a missing setting means allowed. Example:
        /// a parent item whose PhotosAvailableItems is null gives true; a subitem whose
        /// PhotosAvailableSubitems is false gives false; an item that is neither a parent nor a
        /// subitem gives false.
        /// </summary>
        public bool PhotosEnabled(SheetPropertyView property)
        {
            ObservationOverviewItem currentItem = _presenter.GetCurrentItem();

            if (currentItem.IsParentItem)
            {
                return property.PhotosAvailableItems ?? true;
            }

            if (currentItem.IsSubitem)
            {
                return property.PhotosAvailableSubitems ?? true;
            }

            return false;
        }

        /// <summary>
        /// After editing, a local broadcast tells the pinned row to reload this property, the
        /// editor reference is dropped, and the footer is refreshed together with its property
        /// list.
        /// </summary>
        public void OnPropertyDialogClosed(string propertyId)
        {
            Intent intent = new Intent("local_intent_ReloadFixedRow");
            intent.PutExtra("local_intent_ReloadFixedRow_PropertyId", propertyId);
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);

            _editMutableValueContainerDialogFragment = null;
            UpdateItemInfoFooter(true);
        }

        public MutableValueContainer GetMutableValueContainer(string propertyId)
        {
            // Null when the presenter holds no value for the property.
            if (ContextInformationPresenter.TryGetPropertyValue(propertyId, out MutableValueContainer valueContainer))
            {
                return valueContainer;
            }
            return null;
        }

        public IPropertyViewModel GetProperty(string propertyId)
        {
            return ContextInformationPresenter.Headers.FirstOrDefault(h => h.PropertyId == propertyId);
        }

        public bool IsReadOnly(IPropertyViewModel property)
        {
            return _presenter.IsReadOnly(property as SheetPropertyView);
        }

        public void SaveMutableValueContainers()
        {
            ContextInformationPresenter.SaveItemPropertyValues();
        }

        public string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer)
        {
            // The raw container is wrapped only to get its display string.
            return new MutableValueContainer(valueContainer, property.PropertyId).ValueContainer.ToValueString();
        }

        public bool HasPhoto(IPropertyViewModel property)
        {
            // True when the presenter lists at least one photo for the property.
            return ContextInformationPresenter.GetPhotosForProperty(property.PropertyId).Any();
        }

        public PhotoViewModel GetPhotoViewModel(IPropertyViewModel property)
        {
            // The view model points back to this activity as its parent and carries the sheet, the
            // property's value group and the user.
            return new PhotoViewModel
            {
                ParentPresenter = this,
                SheetId = ContextInformationPresenter.Sheet.SheetId,
                PropertyValueGroupId = ContextInformationPresenter.GetPropertyPropertyValueGroupId(property.PropertyId),
                UserId = UserId
            };
        }

        public (string, string) ItemNavigationDisplayTexts => ContextInformationPresenter.ItemNavigationDisplayTexts;

        /// <summary>
        /// A null item is rejected. Otherwise the navigation view updates and the menu is rebuilt
        /// so its items match the new selection.
        /// </summary>
        public void SelectedListViewSheetItemChanged(ListViewSheetItem listViewSheetItem)
        {
            if (listViewSheetItem == null)
            {
                throw new ArgumentNullException(nameof(listViewSheetItem));
            }

            _itemNavigationView.SelectedItemChanged();
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Both presenters release this view before the receiver's handlers are detached, if a
        /// receiver is still registered.
        /// </summary>
        protected override void OnDestroy()
        {
            ContextInformationPresenter.OnDestroyContextInformationView(this);
            ItemInfoFooterPresenter.OnDestroyItemInfoFooterView();

            if (_bluetoothDeviceReceiver != null)
            {
                _bluetoothDeviceReceiver.Connected -= OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed -= OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected -= OnBluetoothDeviceDisconnected;
                _bluetoothDeviceReceiver.ValueScanned -= OnBluetoothDeviceValueScanned;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Rebuilds the grid, pins the presenter's selected item and refreshes the footer together
        /// with its property list.
        /// </summary>
        public void RefreshContextInformation()
        {
            RefreshGrid();
            OnRowPinned(ContextInformationPresenter.SelectedListViewSheetItem);
            UpdateItemInfoFooter(true);
        }

        public void ShowItemNotFoundDialog(string title, string message, string buttonText)
        {
            // The dialog can't be cancelled by tapping outside it; its single button only closes
            // it.
            new AlertDialog.Builder(this)
                .SetMessage(message)
                .SetTitle(title)
                .SetPositiveButton(buttonText, (sender, args) =>
                {
                })
                .SetCancelable(false)
                .Show();
        }

        /// <summary>
        /// While state is saved, the request is stored and replayed in OnResumeFragments. Otherwise
        /// a dialog is shown only if none is already active, so a second scan while one is open is
        /// dropped.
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
                ItemSelectionDialogFragment.GetInstance(items, barcode).Show(SupportFragmentManager, TagItemSelectionDialog);
                _itemSelectionDialogIsActive = true;
            }
        }

        public void OnItemSelectionDialogDismissed()
        {
            _itemSelectionDialogIsActive = false;
        }

        /// <summary>
        /// The index isn't read; the presenter already holds the new selection, which the full
        /// refresh displays.
        /// </summary>
        public void JumpToItem(int itemIndex)
        {
            RefreshContextInformation();
        }

        public void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed)
        {
            Intent intent = FullscreenPhotoActivity.CreateIntent(this, photoId, photoPath, deleteAllowed);
            // Started for a result so a delete from the viewer returns through OnActivityResult.
            StartActivityForResult(intent, RequestCodeFullscreenPhoto);
        }

        public void RefreshViewsAfterPhotosChangedWhenDialogIsVisisble()
        {
            // Only an open editor is reloaded; with none, nothing happens.
            _editMutableValueContainerDialogFragment?.ReloadPhotos();
        }


        #region IHasBluetoothDeviceOptionView

        public void OpenBluetoothDeviceSelectorDialog()
        {
            // Opens the selector through the check's callback. A prompt to turn Bluetooth on
            // returns through the RequestEnableBluetooth branch of OnActivityResult.
            BluetoothHelper.CheckBluetoothEnabled(this, ShowBluetoothSelectorDialog);
        }

        public void OnBluetoothDeviceSelectorDialogDeviceSelected()
        {
            ContextInformationPresenter.ConnectBluetoothScanner();
        }

        public void ConnectDevice(string macAddress)
        {
            // The service is bound before the connect call is made through the binder.
            BindBluetoothService();
            BluetoothDeviceServiceBinder.GetBluetoothDeviceService().ConnectDevice(macAddress);
        }

        /// <summary>
        /// Runs only while bound. The device is disconnected only when a connection exists, and the
        /// binding is then released and its connection dropped, so a later ConnectDevice binds
        /// again.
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
        /// Deferred while state is saved and replayed in OnResumeFragments; the dialog starts from
        /// the presenter's connected device.
        /// </summary>
        private void ShowBluetoothSelectorDialog()
        {
            if (_isStateAlreadySaved)
            {
                _pendingBluetoothDeviceSelectorDialog = true;
                return;
            }

            BluetoothDeviceSelectorDialogFragment fragment = BluetoothDeviceSelectorDialogFragment.GetInstance(ContextInformationPresenter.GetConnectedBluetoothDevice());
            fragment.Show(SupportFragmentManager, TagBluetoothDeviceSelectorDialog);
        }

        public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null)
        {
            // Posted to the UI thread so Bluetooth callbacks on other threads can report errors.
            RunOnUiThread(() =>
            {
                SnackbarFactory.MakeSnackbar(_parentCoordinatorLayout, message, actionText, buttonAction).Show();
            });
        }

        private void OnBluetoothDeviceConnectedEvent(ObservationBluetoothDevice observationBluetoothDevice)
        {
            // Unlike the handlers below, this one calls the presenter directly without posting to
            // the UI thread.
            ContextInformationPresenter.OnBluetoothDeviceConnected(observationBluetoothDevice);
        }

        private void OnBluetoothDeviceConnectFailed(ObservationBluetoothDevice device, string message)
        {
            // The presenter handles the failure before the menu is rebuilt, so the connect item
            // reflects the new state.
            RunOnUiThread(() =>
            {
                ContextInformationPresenter.OnBluetoothDeviceConnectFailed(device);
                this.InvalidateOptionsMenu();
            });
        }

        private void OnBluetoothDeviceDisconnected(ObservationBluetoothDevice device, string reason)
        {
            RunOnUiThread(() =>
            {
                ContextInformationPresenter.OnBluetoothDeviceDisconnected(device, reason);
                this.InvalidateOptionsMenu();
            });
        }

        private void OnBluetoothDeviceValueScanned(ObservationBluetoothDevice device, string scannedValue)
        {
            RunOnUiThread(() =>
            {
                // The scanned value goes to the presenter on the UI thread; the device argument
                // isn't passed on.
                ContextInformationPresenter.OnBluetoothDeviceValueReceived(scannedValue);
            });
        }

	    public void UpdateItemInfoFooter(bool refreshPropertyList = true)
	    {
	        // The presenter computes the footer items and hands them back through
	        // UpdateItemInfoFooterInView.
	        ItemInfoFooterPresenter.UpdateItemInfoFooter(this, refreshPropertyList);
	    }

        #endregion

        private void FooterSettingsButtonClick(object sender, EventArgs e)
        {
            // The result is handled by the RequestCodeItemInfoFooterSettings branch of
            // OnActivityResult.
            Intent intent = new Intent(this, typeof(ItemInfoFooterSettingsActivity));
            StartActivityForResult(intent, RequestCodeItemInfoFooterSettings);
        }

        public void UpdateItemInfoFooterInView(List<KeyValuePair<string, string>> footerItems)
        {
            // Posted to the UI thread; skipped when the footer helper doesn't exist yet.
            RunOnUiThread(() =>
	        {
	            if (_itemInfoFooterHelper != null)
	            {
	                _itemInfoFooterHelper.SetFooterItems(footerItems);
	            }
	        });
        }

        public void OnPropertyValueScanned( string scannedValue)
        {
            // The value goes only to an open property editor and is dropped when none is open.
            _editMutableValueContainerDialogFragment?.SetScannedValue(scannedValue);
        }
    }
}
