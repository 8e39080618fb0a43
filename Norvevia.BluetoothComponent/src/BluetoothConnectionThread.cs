using Android.Bluetooth;
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='BluetoothConnectionThread']"
}
