/*
 * Links binding to the activity. When the service's binder arrives, it is stored on the activity,
 * the activity is marked as bound, and it is told to connect its current device. On disconnect,
 * both the binder and the flag are cleared.
 */
using Android.Content;
using Android.OS;

namespace NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth
{
    public class BluetoothDeviceServiceConnection : Java.Lang.Object, IServiceConnection
    {
        IBluetoothDeviceActivity _activity;

        public BluetoothDeviceServiceConnection(IBluetoothDeviceActivity activity)
        {
            this._activity = activity;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // A binder of any other type is ignored, and the activity stays unbound.
            if (service is BluetoothDeviceService.BluetoothDeviceServiceBinder binder)
            {
                this._activity.BluetoothDeviceServiceBinder = binder;
                this._activity.IsBoundToBluetoothService = true;
                this._activity.ConnectCurrentDevice();
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            this._activity.IsBoundToBluetoothService = false;
            this._activity.BluetoothDeviceServiceBinder = null;
        }
    }
}
