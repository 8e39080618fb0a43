using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.LocalBroadcastManager.Content;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth
{
    /// <summary>
    /// Connects the configured Bluetooth scanner and lists every line it sends, so the user can
    /// check the scanner and its end-of-line setting outside a sheet. The presenter
    /// (IBluetoothDeviceTestPresenter) is no IBluetoothPresenter, so CameraAndBluetoothScanManager
    /// does not fit: like ObservationActivity, this screen binds BluetoothDeviceService itself and
    /// hears its broadcasts. Leaving the screen unbinds the service, which closes the connection.
    /// </summary>
    [Activity(Label = "Test bluetooth device", Theme = "@style/ObsApi", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class BluetoothDeviceTestActivity : AppCompatActivity, IBluetoothDeviceTestView, IBluetoothDeviceActivity
    {
        private const string TagBluetoothDeviceSelectorDialog = "TagBluetoothDeviceSelectorDialog";

        private CoordinatorLayout _parentCoordinatorLayout;
        private TextView _txtConnectionStatus;
        private Button _btnConnect;
        private TextView _txtScannedValues;
        private BluetoothDeviceServiceConnection _bluetoothServiceConnection;
        private BluetoothDeviceServiceBroadcastReceiver _bluetoothDeviceReceiver;
        private bool _isStateAlreadySaved;
        private bool _pendingBluetoothDeviceSelectorDialog;

        private IBluetoothDeviceTestPresenter Presenter { get; set; }

        public bool IsConnected => IsBoundToBluetoothService && BluetoothDeviceServiceBinder.GetBluetoothDeviceService().IsConnected;

        public bool IsConnecting => IsBoundToBluetoothService && BluetoothDeviceServiceBinder.GetBluetoothDeviceService().IsConnecting;

        public ObservationBluetoothDevice ConnectedDevice => IsBoundToBluetoothService
            ? BluetoothDeviceServiceBinder.GetBluetoothDeviceService().ConnectedDevice
            : null;

        public BluetoothDeviceService.BluetoothDeviceServiceBinder BluetoothDeviceServiceBinder { get; set; }

        public bool IsBoundToBluetoothService { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.BluetoothDeviceTestActivityView);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _parentCoordinatorLayout = FindViewById<CoordinatorLayout>(Resource.Id.coordinatorParent);
            _txtConnectionStatus = FindViewById<TextView>(Resource.Id.txtConnectionStatus);
            _txtScannedValues = FindViewById<TextView>(Resource.Id.txtScannedValues);
            _btnConnect = FindViewById<Button>(Resource.Id.btnConnect);
            _btnConnect.Click += BtnConnectOnClick;

            CreatePresenter();

            // Bound at once, so the service is there when the user first presses connect.
            BindToBluetoothService();
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateBluetoothDeviceTestPresenter();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _isStateAlreadySaved = false;

            // The presenter resets the status to "connect"; a connection that outlived the pause
            // is shown again.
            Presenter.OnResume(this);
            if (IsConnected)
            {
                ShowConnected();
            }

            if (_pendingBluetoothDeviceSelectorDialog)
            {
                ShowBluetoothSelectorDialog();
                _pendingBluetoothDeviceSelectorDialog = false;
            }

            // Registered while resumed only, as on the observation screens.
            if (_bluetoothDeviceReceiver == null)
            {
                _bluetoothDeviceReceiver = new BluetoothDeviceServiceBroadcastReceiver();
                _bluetoothDeviceReceiver.Connected += OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed += OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected += OnBluetoothDeviceDisconnectedEvent;
                _bluetoothDeviceReceiver.ValueScanned += OnBluetoothDeviceValueScanned;
                LocalBroadcastManager.GetInstance(this).RegisterReceiver(_bluetoothDeviceReceiver, new IntentFilter(BluetoothDeviceService.Broadcasts.ActionName));
            }

            InvalidateOptionsMenu();
        }

        protected override void OnPause()
        {
            // Dialog requests from here on wait for the next resume.
            _isStateAlreadySaved = true;

            if (_bluetoothDeviceReceiver != null)
            {
                LocalBroadcastManager.GetInstance(this).UnregisterReceiver(_bluetoothDeviceReceiver);
                _bluetoothDeviceReceiver.Connected -= OnBluetoothDeviceConnectedEvent;
                _bluetoothDeviceReceiver.ConnectFailed -= OnBluetoothDeviceConnectFailed;
                _bluetoothDeviceReceiver.Disconnected -= OnBluetoothDeviceDisconnectedEvent;
                _bluetoothDeviceReceiver.ValueScanned -= OnBluetoothDeviceValueScanned;
                _bluetoothDeviceReceiver = null;
            }

            base.OnPause();

            Presenter.OnPause(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (IsBoundToBluetoothService)
            {
                UnbindService(_bluetoothServiceConnection);
                IsBoundToBluetoothService = false;
            }

            _btnConnect.Click -= BtnConnectOnClick;
        }

        /// <summary>
        /// The presenter's ShowConnectMenuItem reads the active view without a null check, so the
        /// menu must be built only while resumed: Android builds it after OnResume, and it is
        /// invalidated only from OnResume and the connection events heard while resumed.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);

            var itemSelectDevice = menu.Add(0, Resource.Id.menuDeviceSelectorConnect, 0, Presenter.OpenBluetoothDeviceSelectorMenuItemText);
            itemSelectDevice.SetShowAsAction(ShowAsAction.Never);

            // Offered only for a selected scanner that is still paired.
            if (Presenter.ShowConnectMenuItem)
            {
                BluetoothDevice device = BluetoothHelper.FindBluetoothDevice(Presenter.SelectedBluetoothScannerMacAddress);
                if (device != null)
                {
                    var itemConnect = menu.Add(0, Resource.Id.menuDeviceSelectorReconnect, 1, Presenter.GetConnectLastDeviceMenuItemText(device.Name));
                    itemConnect.SetShowAsAction(ShowAsAction.Never);
                }
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            else if (item.ItemId == Resource.Id.menuDeviceSelectorConnect)
            {
                Presenter.OpenBluetoothDeviceSelectorDialog(this);
                return true;
            }
            else if (item.ItemId == Resource.Id.menuDeviceSelectorReconnect)
            {
                // The item is shown only while not connected, so the toggle connects.
                Presenter.ConnectBluetoothDevice(this);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == BluetoothHelper.RequestEnableBluetooth)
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
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        private void BtnConnectOnClick(object sender, EventArgs e)
        {
            Presenter.ConnectBluetoothDevice(this);
        }

        #region Implementation of IBluetoothDeviceTestView

        public void SetConnectButtonToConnecting()
        {
            _btnConnect.SetText(Resource.String.connecting);
        }

        public void SetConnectionStatusTextToConnect()
        {
            _txtConnectionStatus.SetText(Resource.String.not_connected);
            _btnConnect.SetText(Resource.String.connect);
        }

        public void OpenBluetoothDeviceSelectorDialog()
        {
            BluetoothHelper.CheckBluetoothEnabled(this, ShowBluetoothSelectorDialog);
        }

        /// <summary>
        /// The dialog has stored the chosen scanner. The presenter's connect is a toggle, so a
        /// current connection is dropped first and the chosen scanner is then connected.
        /// </summary>
        public void OnBluetoothDeviceSelectorDialogDeviceSelected()
        {
            Presenter.DisconnectBluetoothScanner();
            Presenter.ConnectBluetoothDevice(this);
        }

        public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null)
        {
            RunOnUiThread(() =>
            {
                SnackbarFactory.MakeSnackbar(_parentCoordinatorLayout, message, actionText, buttonAction).Show();
            });
        }

        public void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            ShowConnected();
            InvalidateOptionsMenu();
        }

        public void OnBluetoothDeviceDisconnected()
        {
            SetConnectionStatusTextToConnect();
            InvalidateOptionsMenu();
        }

        public void OnPropertyValueScanned(string scannedValue)
        {
            _txtScannedValues.Text = string.IsNullOrEmpty(_txtScannedValues.Text)
                ? scannedValue
                : _txtScannedValues.Text + "\n" + scannedValue;
        }

        /// <summary>
        /// If the service is not bound yet, this only starts binding; see ConnectCurrentDevice.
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
        /// The service reports no Disconnected for a connection closed on request, so the screen
        /// shows it here.
        /// </summary>
        public void DisconnectDevice()
        {
            if (IsBoundToBluetoothService)
            {
                BluetoothDeviceServiceBinder.GetBluetoothDeviceService().DisconnectDevice();
            }

            OnBluetoothDeviceDisconnected();
        }

        #endregion

        /// <summary>
        /// Called once the service is bound. Unlike the observation screens this screen connects
        /// only when the user asks, so binding connects nothing.
        /// </summary>
        public void ConnectCurrentDevice()
        {
        }

        /// <summary>
        /// The connected device's name comes from the presenter's menu text, so status and menu
        /// read alike; the same button then disconnects.
        /// </summary>
        private void ShowConnected()
        {
            _txtConnectionStatus.Text = Presenter.OpenBluetoothDeviceSelectorMenuItemText;
            _btnConnect.SetText(Resource.String.disconnect);
        }

        private void BindToBluetoothService()
        {
            if (!IsBoundToBluetoothService)
            {
                var intent = new Intent(this, typeof(BluetoothDeviceService));
                _bluetoothServiceConnection = new BluetoothDeviceServiceConnection(this);
                BindService(intent, _bluetoothServiceConnection, Bind.AutoCreate);
            }
        }

        private void ShowBluetoothSelectorDialog()
        {
            if (_isStateAlreadySaved)
            {
                _pendingBluetoothDeviceSelectorDialog = true;
            }
            else
            {
                BluetoothDeviceSelectorDialogFragment.GetInstance(Presenter.GetConnectedBluetoothDevice()).Show(SupportFragmentManager, TagBluetoothDeviceSelectorDialog);
            }
        }

        // As on the observation screens, each of the service's broadcasts is passed on through
        // RunOnUiThread, since the views may be touched only there.
        private void OnBluetoothDeviceConnectedEvent(ObservationBluetoothDevice device)
        {
            RunOnUiThread(() => OnBluetoothDeviceConnected(device));
        }

        private void OnBluetoothDeviceConnectFailed(ObservationBluetoothDevice device, string message)
        {
            RunOnUiThread(() =>
            {
                ShowBluetoothErrorMessage(message);
                OnBluetoothDeviceDisconnected();
            });
        }

        private void OnBluetoothDeviceDisconnectedEvent(ObservationBluetoothDevice device, string reason)
        {
            RunOnUiThread(OnBluetoothDeviceDisconnected);
        }

        private void OnBluetoothDeviceValueScanned(ObservationBluetoothDevice device, string scannedValue)
        {
            RunOnUiThread(() => OnPropertyValueScanned(scannedValue));
        }
    }
}
