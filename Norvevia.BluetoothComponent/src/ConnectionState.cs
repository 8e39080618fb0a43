/*
 * Lists the three connection states in order: not connected, connecting, connected.
 */
using Android.Runtime;

namespace Norvevia.BluetoothComponent
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.norvevia.bluetoothcomponent']/class[@name='BluetoothDeviceConnector']"
	public enum ConnectionState
	{
		NotConnected,
		Connecting,
		Connected
	}
}
