using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// Finds an item among all trials of the user, by part of its name or description or by its
    /// whole barcode (typed, or scanned with the camera or a Bluetooth scanner), lists the sheets
    /// that hold it and opens one of them on that item. Opened from the sheets screen's deep search
    /// button (Settings.ShowDeepSearchButtonInSheetsView).
    /// </summary>
    [Activity(Label = "Deep search", Theme = "@style/ObsApi")]
    public class DeepSearchActivity : CameraAndBluetoothScanActivity, IHasBluetoothDeviceSelectorOptionView
    {
        private IDeepSearchPresenter _presenter;
        private CameraAndBluetoothScanManager _scanManager;

        private EditText _searchEditText;
        private RecyclerView _itemsRecyclerView;
        private RecyclerView _sheetsRecyclerView;

        private DeepSearchItemViewModel _itemViewModel;

        public string UserId => AppParams.GetUserId(ApplicationContext);

        public override View ErrorMessageParentView { get; protected set; }

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(DeepSearchActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.DeepSearchActivityView);

            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            ErrorMessageParentView = FindViewById(Resource.Id.coordinatorParent);

            CreatePresenter();
            _scanManager = new CameraAndBluetoothScanManager(this);

            _itemViewModel = new DeepSearchItemViewModel();
            _itemViewModel.AddItems(_presenter.GetAllItems(UserId));

            _itemsRecyclerView = FindViewById<RecyclerView>(Resource.Id.rvItems);
            _itemsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            _itemsRecyclerView.SetAdapter(new DeepSearchItemRecyclerAdapter(_itemViewModel.Items, OnItemClicked));

            _sheetsRecyclerView = FindViewById<RecyclerView>(Resource.Id.rvSheets);
            _sheetsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));

            _searchEditText = FindViewById<EditText>(Resource.Id.etxtSearch);
            _searchEditText.TextChanged += (sender, e) => ShowItemsForSearch(_searchEditText.Text);
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            _presenter = context.CreateDeepSearchPresenter();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The presenter passes scanned values to the view that resumed last; the manager hands
            // them to OnBluetoothScanResult.
            _presenter.OnResumeBluetoothView(_scanManager);
            _scanManager.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _scanManager.OnPause();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            _scanManager.OnCreateOptionsMenu(menu, (IBluetoothPresenter)_presenter);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow closes the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            _scanManager.OnOptionsItemSelected(item);

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A camera scan reports from a worker thread, so the search field is set on the UI thread.
        /// </summary>
        public override void OnBluetoothScanResult(string result)
        {
            RunOnUiThread(() => _searchEditText.Text = result);
        }

        /// <summary>
        /// The cell models decide the match: part of the name or description, or the whole barcode.
        /// A new search drops the item picked before, so no sheets show until one is picked anew.
        /// </summary>
        private void ShowItemsForSearch(string text)
        {
            _presenter.Item = null;
            _sheetsRecyclerView.SetAdapter(null);
            _itemViewModel.Items.Clear();
            _itemViewModel.Items.AddRange(_itemViewModel.AllItems.Where(i => i.IsResultForSearch(text)));
        }

        /// <summary>
        /// GetSheetItem and the filter calls below read the presenter's Item, so it is set first.
        /// </summary>
        private void OnItemClicked(Item item)
        {
            _presenter.Item = item;

            var sheetViewModel = new DeepSearchSheetViewModel();
            sheetViewModel.AddItems(_presenter.GetTrialsForSheetItem(item.ItemId, UserId));
            _sheetsRecyclerView.SetAdapter(new DeepSearchSheetRecyclerAdapter(sheetViewModel.Items, OnSheetClicked));
        }

        /// <summary>
        /// A sheet opens on the item only when the item passes the sheet's working filter; otherwise
        /// the user may add it to the filter first.
        /// </summary>
        private void OnSheetClicked(TrialSheet sheet)
        {
            var listViewSheetItem = new ListViewSheetItem(sheet, _presenter.GetSheetItem(sheet.SheetId), _presenter.Item);

            if (_presenter.PropertyInFilter(sheet, UserId, listViewSheetItem))
            {
                OpenSheetOnItem(sheet);
                return;
            }

            new AlertDialog.Builder(this)
                .SetTitle(DeepSearchPresenter.GotoItemText)
                .SetMessage(DeepSearchPresenter.ItemNotInYourFilterText)
                .SetPositiveButton(DeepSearchPresenter.AddToFilterAndContinueText, (sender, args) =>
                {
                    _presenter.AddItemsToFilter(new List<ListViewSheetItem> { listViewSheetItem }, sheet, UserId);
                    OpenSheetOnItem(sheet);
                })
                .SetNegativeButton(DeepSearchPresenter.CancelText, (sender, args) => { })
                .Show();
        }

        /// <summary>
        /// The sheet is not marked as the first one, so it does not ask for its item filter on
        /// opening: the user came for this item.
        /// </summary>
        private void OpenSheetOnItem(Sheet sheet)
        {
            var intent = ObservationActivity.NewInstance(this, sheet.SheetId, false);
            intent.PutExtra(ObservationActivity.ParameterItemId, _presenter.Item.ItemId);
            intent.PutExtra(ObservationActivity.ParameterShouldNavigateToItem, true);
            StartActivity(intent);
        }

        #region IHasBluetoothDeviceSelectorOptionView

        // The device selector dialog reaches only its activity, so the activity forwards to its
        // scan manager, which does the Bluetooth work for this screen.

        public bool IsConnected => _scanManager.IsConnected;

        public bool IsConnecting => _scanManager.IsConnecting;

        public ObservationBluetoothDevice ConnectedDevice => _scanManager.ConnectedDevice;

        public void OpenBluetoothDeviceSelectorDialog() => _scanManager.OpenBluetoothDeviceSelectorDialog();

        public void OnBluetoothDeviceSelectorDialogDeviceSelected() => _scanManager.OnBluetoothDeviceSelectorDialogDeviceSelected();

        public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null) => _scanManager.ShowBluetoothErrorMessage(message, actionText, buttonAction);

        public void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice) => ((IHasBluetoothDeviceSelectorOptionView)_scanManager).OnBluetoothDeviceConnected(observationBluetoothDevice);

        public void OnBluetoothDeviceDisconnected() => _scanManager.OnBluetoothDeviceDisconnected();

        public void OnPropertyValueScanned(string scannedValue) => _scanManager.OnPropertyValueScanned(scannedValue);

        public void ConnectDevice(string macAddress) => _scanManager.ConnectDevice(macAddress);

        public void DisconnectDevice() => _scanManager.DisconnectDevice();

        #endregion
    }
}
