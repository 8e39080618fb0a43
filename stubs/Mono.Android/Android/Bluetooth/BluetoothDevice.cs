// Stand-in for the Android host (Mono.Android): Android.Bluetooth.BluetoothDevice, a remote Bluetooth device of the stand-in adapter.
using System;
using Android.Runtime;

namespace Android.Bluetooth
{
    [Register("android/bluetooth/BluetoothDevice", DoNotGenerateAcw = true)]
    public sealed partial class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address, string name, Bond bondState)
        {
            Address = address;
            Name = name;
            BondState = bondState;
        }

        private BluetoothDevice(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string Address { get; }

        public string Name { get; }

        public Bond BondState { get; }
    }
}
