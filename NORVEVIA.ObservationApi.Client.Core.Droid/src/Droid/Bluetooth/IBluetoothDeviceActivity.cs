/*
 * Declares what an Android activity exposes to work with the Bluetooth device service: the service
 * binder it holds, a flag that says whether it is bound, and a call to connect the current device.
 * Both properties have setters.
 */
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Enums;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth
{
    public interface IBluetoothDeviceActivity
    {
        BluetoothDeviceService.BluetoothDeviceServiceBinder BluetoothDeviceServiceBinder { get; set; }
        bool IsBoundToBluetoothService { get; set; }
        void ConnectCurrentDevice();
    }
}
