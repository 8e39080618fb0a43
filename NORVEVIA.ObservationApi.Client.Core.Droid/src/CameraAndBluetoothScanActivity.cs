/*
 * Base for AppCompat activities that show error messages under a parent view and receive Bluetooth
 * scan results as strings.
 */
using AndroidX.AppCompat.App;

public abstract class CameraAndBluetoothScanActivity : AppCompatActivity, NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth.IHasCameraAndBluetoothScanActivity
{
    public abstract Android.Views.View ErrorMessageParentView { get; protected set; }

    public abstract void OnBluetoothScanResult(string result);
}
