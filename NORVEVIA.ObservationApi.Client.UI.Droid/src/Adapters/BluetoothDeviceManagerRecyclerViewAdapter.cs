/*
 * Shows a list of Bluetooth devices in a RecyclerView and reports which one the user taps.
 * OnCreateViewHolder inflates each row, makes the adapter itself the row's click listener and
 * stores the holder in the row's Tag. OnClick reads that Tag back, and OnPostionClicked looks up
 * the device at the holder's position, refreshes the list and raises SelectBluetoothDeviceClicked.
 * The device list is kept as the same instance the caller passed in, so the caller's later edits
 * to it are what the adapter binds.
 */
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Runtime;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using AndroidX.RecyclerView.Widget;
using Java.Lang;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class BluetoothDeviceManagerRecyclerViewAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        public delegate void BluetoothDeviceClickedDelegate(BluetoothDevice device);

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly List<BluetoothDevice> _bluetoothDevices;

        public BluetoothDeviceManagerRecyclerViewAdapter(List<BluetoothDevice> bluetoothDevices)
        {
            _bluetoothDevices = bluetoothDevices;
        }

        public int SelectedItemIndex { get; set; }

        public event BluetoothDeviceClickedDelegate SelectBluetoothDeviceClicked;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as BluetoothDeviceViewHolder;

            if (!(holder is BluetoothDeviceViewHolder))
                throw new System.ApplicationException("BluetoothDeviceViewHolder viewholder not set");

            var bluetoothDevice = _bluetoothDevices[position];

            viewHolder.BindBluetoothDevice(bluetoothDevice);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.BluetoothDeviceListItemView, parent, false);
            var viewHolder = new BluetoothDeviceViewHolder(itemView);
            itemView.SetOnClickListener(this);
            itemView.Tag = viewHolder;
            return viewHolder;
        }

        public override int ItemCount => _bluetoothDevices.Count;

        public void OnClick(View v)
        {
            // AdapterPosition is NoPosition while a row is being removed or is waiting for layout,
            // so such clicks are dropped instead of indexing the list with -1.
            if (v.Tag is BluetoothDeviceViewHolder holder && holder.AdapterPosition != RecyclerView.NoPosition) OnPostionClicked(holder.AdapterPosition);
        }

        protected virtual void OnPostionClicked(int position)
        {
            // The handler is copied first so that the null check and the Invoke see the same
            // subscriber set even if it changes in between.
            var handler = SelectBluetoothDeviceClicked;

            var bluetoothDevice = _bluetoothDevices[position];
            NotifyDataSetChanged();

            handler?.Invoke(bluetoothDevice);
        }
    }
}
