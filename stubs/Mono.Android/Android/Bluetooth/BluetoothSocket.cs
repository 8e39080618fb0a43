// Stand-in for the Android host (Mono.Android): Android.Bluetooth.BluetoothSocket, a connection to a remote device.
using System;
using Android.Runtime;

namespace Android.Bluetooth
{
    [Register("android/bluetooth/BluetoothSocket", DoNotGenerateAcw = true)]
    public sealed partial class BluetoothSocket : Java.Lang.Object
    {
        private BluetoothSocket(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
