/*
 * Declares the presenter for the Bluetooth device test screen. OnResume and OnPause take the view
 * and follow its lifecycle. Between those calls, callers can open the device selector, connect or
 * disconnect the scanner, and read the connected device. GetConnectLastDeviceMenuItemText builds a
 * menu label from a device name.
 */
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IBluetoothDeviceTestPresenter
    {
        void OnResume(IBluetoothDeviceTestView view);
        void OnPause(IBluetoothDeviceTestView view);
        bool ShowConnectMenuItem { get; }
        void DisconnectBluetoothScanner();
        ObservationBluetoothDevice GetConnectedBluetoothDevice();
        void OpenBluetoothDeviceSelectorDialog(IHasBluetoothDeviceSelectorOptionView bluetoothDeviceSelectorView);
        void ConnectBluetoothDevice(IBluetoothDeviceTestView view);
        string OpenBluetoothDeviceSelectorMenuItemText { get; }
        string SelectedBluetoothScannerMacAddress { get; }
        string GetConnectLastDeviceMenuItemText(string deviceName);
    }

}
