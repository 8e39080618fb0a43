/*
 * View contract for views that can pick and use a Bluetooth device. The view opens the selector,
 * connects by MAC address or disconnects, and exposes its connection state and device. It receives
 * callbacks for connection changes, errors and scanned values.
 */
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IHasBluetoothDeviceSelectorOptionView
    {
        void OpenBluetoothDeviceSelectorDialog();
        void OnBluetoothDeviceSelectorDialogDeviceSelected();
        void ShowBluetoothErrorMessage(string message, string actionText = null, System.Action buttonAction = null);
        void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice);
        void OnBluetoothDeviceDisconnected();

        void OnPropertyValueScanned(string scannedValue);

        bool IsConnected { get; }
        bool IsConnecting { get; }
        void ConnectDevice(string macAddress);
        void DisconnectDevice();

        ObservationBluetoothDevice ConnectedDevice { get; }
    }
}
