using Android.Content;
using AndroidX.LocalBroadcastManager.Content;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.BroadcastReceivers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth
{
    public partial class CameraAndBluetoothScanManager
    {
        /// <summary>
        /// Registers the receivers for the Bluetooth service's broadcasts and for scanner-app
        /// barcodes, once; OnCreateOptionsMenu calls this on every menu rebuild.
        /// </summary>
        private void SetupBluetooth()
        {
            if (BluetoothDeviceReceiver == null)
            {
                BluetoothDeviceReceiver = new BluetoothDeviceServiceBroadcastReceiver();
                BluetoothDeviceReceiver.Connected += OnBluetoothDeviceConnected;
                BluetoothDeviceReceiver.ConnectFailed += OnBluetoothDeviceConnectFailed;
                BluetoothDeviceReceiver.Disconnected += OnBluetoothDeviceDisconnected;
                BluetoothDeviceReceiver.ValueScanned += OnBluetoothDeviceValueReceived;
                LocalBroadcastManager.GetInstance(Activity).RegisterReceiver(BluetoothDeviceReceiver, new IntentFilter("com.norvevia.observationapi.BluetoothDeviceService.BluetoothBroadcasts"));
            }

            if (BarcodeIntentReceiver == null)
            {
                BarcodeIntentReceiver = new BarcodeIntentReceiver(Presenter.BarcodeScanIntentExtraBarcode);
                BarcodeIntentReceiver.OnBarcodeReceived += OnIntentBarcodeReceived;
                Activity.RegisterReceiver(BarcodeIntentReceiver, new IntentFilter(Presenter.BarcodeScanIntentAction));
            }
        }

        private void OnIntentBarcodeReceived(string barcode)
        {
            Activity?.RunOnUiThread(() =>
            {
                Presenter.OnBarcodeReceivedFromIntent(barcode);
            });
        }

        /// <summary>
        /// The presenter reports a new connection; the menu is rebuilt so its device items show
        /// it. Explicit, because the private method of the same signature forwards the service's
        /// event to the presenter.
        /// </summary>
        void IHasBluetoothDeviceSelectorOptionView.OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            Activity?.InvalidateOptionsMenu();
        }

        public void OnBluetoothDeviceDisconnected()
        {
            Activity?.InvalidateOptionsMenu();
        }
    }
}
