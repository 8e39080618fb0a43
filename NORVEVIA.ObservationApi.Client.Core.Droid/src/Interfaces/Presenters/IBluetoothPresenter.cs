/*
 * Declares the Bluetooth and barcode scanning contract that three presenter interfaces in this
 * code extend. Scanned input arrives through separate entry points: OnBarcodeReceivedFromIntent
 * for barcodes delivered by an Android intent, OnBluetoothDeviceValueReceived for values from a
 * Bluetooth device, and OnPropertyValueScanned for a scanned property value. Connection state
 * changes come back through the connected, connect-failed and disconnected callbacks, which mirror
 * the events of IBluetoothDeviceConnector. Menu texts and the selected scanner MAC address are
 * read-only.
 */
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IBluetoothPresenter
    {
        string SelectedBluetoothScannerMacAddress { get; }

        /// <summary>
        /// The only settable member here, so callers can change this flag while the presenter is in
        /// use.
        /// </summary>
        bool ScannerScansForValue { get; set; }

        /// <summary>
        /// The intent action and the extra key together describe how barcodes delivered by intent
        /// are recognised and read.
        /// </summary>
        string BarcodeScanIntentAction { get; }

        string BarcodeScanIntentExtraBarcode { get; }

        bool ShowConnectMenuItem { get; }

        IHasBluetoothDeviceSelectorOptionView ActiveBluetoothView { get; }

        string OpenBluetoothDeviceSelectorMenuItemText { get; }

        string GetConnectLastDeviceMenuItemText(string deviceName);

        void OnSelectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view);

        void OnConnectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view);

        void AutoConnectLastBluetoothScannerIfNeeded();

        ObservationBluetoothDevice GetConnectedBluetoothDevice();

        void DisconnectBluetoothScanner();

        void ConnectBluetoothScanner();

        void OnBarcodeReceivedFromIntent(string barcode);

        void OnBluetoothDeviceValueReceived(string value);

        void OnPropertyValueScanned(string scannedValue);

        void OnBluetoothDeviceDisconnected(ObservationBluetoothDevice observationBluetoothDevice, string reason);

        void OnBluetoothDeviceConnectFailed(ObservationBluetoothDevice observationBluetoothDevice);

        void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice);
    }
}
