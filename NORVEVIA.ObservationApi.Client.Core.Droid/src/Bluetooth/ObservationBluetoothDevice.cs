/*
 * Immutable record of a Bluetooth device's name, MAC address and paired state, set once in the
 * constructor and exposed through read-only properties.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Bluetooth
{
    public class ObservationBluetoothDevice
    {
        private readonly string _macAddress;
        private readonly string _bluetoothName;
        private readonly bool _isPaired;

        public string BluetoothName
        {
            get { return _bluetoothName; }
        }

        public string MacAddress
        {
            get { return _macAddress; }
        }

        public bool IsPaired
        {
            get { return _isPaired; }
        }

        /// <summary>
        /// Values are stored as given, and none of them is checked for null.
        /// </summary>
        public ObservationBluetoothDevice(string bluetoothName, string macAddress, bool isPaired)
        {
            _bluetoothName = bluetoothName;
            _macAddress = macAddress;
            _isPaired = isPaired;
        }
    }
}
