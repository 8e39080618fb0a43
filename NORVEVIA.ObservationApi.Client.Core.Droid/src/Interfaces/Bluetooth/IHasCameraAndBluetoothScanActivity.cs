/*
 * Declares what a screen with camera and Bluetooth scanning provides: a view that hosts error
 * messages and a callback that receives a scan result string.
 */
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth
{
    public interface IHasCameraAndBluetoothScanActivity
    {
        View ErrorMessageParentView { get; }
        void OnBluetoothScanResult(string result);
    }
}
