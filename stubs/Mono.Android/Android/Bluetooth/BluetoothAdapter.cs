// Stand-in for the Android host (Mono.Android): Android.Bluetooth.BluetoothAdapter, the device's (stand-in) Bluetooth radio;
// the host pairs stand-in devices with AddStandInBondedDevice.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Bluetooth
{
    [Register("android/bluetooth/BluetoothAdapter", DoNotGenerateAcw = true)]
    public sealed partial class BluetoothAdapter : Java.Lang.Object
    {
        private static readonly BluetoothAdapter _defaultAdapter = new BluetoothAdapter();

        private readonly List<BluetoothDevice> _bondedDevices = new List<BluetoothDevice>();
        private bool _enabled = true;

        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter => _defaultAdapter;

        public bool IsEnabled => _enabled;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (_bondedDevices)
                    return _bondedDevices.ToList();
            }
        }

        /// <summary>
        /// Pairs a stand-in device (the host's part: a test or the console); an address already
        /// paired gives the device paired before.
        /// </summary>
        public static BluetoothDevice AddStandInBondedDevice(string name, string address)
        {
            if (address == null || !Regex.IsMatch(address, "^[0-9A-F]{2}(:[0-9A-F]{2}){5}$"))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            lock (_defaultAdapter._bondedDevices)
            {
                var device = _defaultAdapter._bondedDevices.FirstOrDefault(d => d.Address == address);
                if (device == null)
                    _defaultAdapter._bondedDevices.Add(device = new BluetoothDevice(address, name, Bond.Bonded));
                return device;
            }
        }

        /// <summary>
        /// Any well-formed address (upper-case "00:11:22:AA:BB:CC") gives a device: the bonded one
        /// with that address, else an unbonded one; a malformed address throws, as in Android.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (address == null || !Regex.IsMatch(address, "^[0-9A-F]{2}(:[0-9A-F]{2}){5}$"))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            lock (_bondedDevices)
                return _bondedDevices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(address, null, Bond.None);
        }
    }
}
