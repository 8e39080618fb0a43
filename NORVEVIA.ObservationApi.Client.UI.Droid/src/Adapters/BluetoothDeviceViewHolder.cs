using Android.Bluetooth;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// One row of the Bluetooth device list, showing the device name and its MAC address.
    /// </summary>
    public class BluetoothDeviceViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _txtName;
        private readonly TextView _txtAddress;

        public BluetoothDeviceViewHolder(View itemView) : base(itemView)
        {
            _txtName = itemView.FindViewById<TextView>(Resource.Id.txtDeviceName);
            _txtAddress = itemView.FindViewById<TextView>(Resource.Id.txtDeviceAddress);
        }

        public void BindBluetoothDevice(BluetoothDevice bluetoothDevice)
        {
            _txtName.Text = bluetoothDevice.Name;
            _txtAddress.Text = bluetoothDevice.Address;
        }
    }
}
