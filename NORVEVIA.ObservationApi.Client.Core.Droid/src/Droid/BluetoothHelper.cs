using System.Linq;
using Android.Bluetooth;
using Android.Content;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Activity = Android.App.Activity;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public static class BluetoothHelper
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The request code for the enable prompt. The calling activity's OnActivityResult must
        /// match it.
        /// </summary>
        public static readonly int RequestEnableBluetooth = 12689;

        private static void ShowBluetoothNotSupportedToast(Activity activity)
        {
            Toast.MakeText(activity, "Your device does not support bluetooth. Bluetooth is required to connect with paired devices.", ToastLength.Short)
                    .Show();
            Log.Info(m => m("Device does not support bluetooth. Unable to connect with paired devices"));
        }

        /// <summary>
        /// Checks whether the device supports Bluetooth and whether the Bluetooth state
        /// is 'on'. If this is the case, the supplied delegate is run. Otherwise, the user
        /// is asked to switch bluetooth on.
        /// </summary>
        public static void CheckBluetoothEnabled(Activity activity, System.Action onBluetoothEnabledAction)
        {
            // Get hold of the local bluetooth adapter
            BluetoothAdapter btAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;

            // Check whether paring is at all supported.
            if (btAdapter == null)
            {
                ShowBluetoothNotSupportedToast(activity);
            }
            else
            {
                // Finally --> Are bluetooth turned on, and if not: ask user
                if (!btAdapter.IsEnabled)
                {
                    // The action is not run after the prompt. The caller has to handle the
                    // activity result itself.
                    PromptEnableBlutoothDialog(activity);
                }
                else
                {
                    if (onBluetoothEnabledAction != null)
                    {
                        onBluetoothEnabledAction();
                    }
                }
            }
        }

        /// <summary>
        /// Shows dialog asking user to turn on bluetooth.
        /// Functions by opening new activity.
        /// </summary>
        private static void PromptEnableBlutoothDialog(Activity activity)
        {
            // Gain permission to use bluetooth from user
            var intent = new Intent("android.bluetooth.adapter.action.REQUEST_ENABLE");
            // The intent string is Android's standard request-enable action, which shows the
            // system dialog.
            activity.StartActivityForResult(intent, BluetoothHelper.RequestEnableBluetooth);
        }

        public static Android.Bluetooth.BluetoothDevice FindBluetoothDevice(string macAdress)
        {
            BluetoothAdapter btAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;

            // Returns null when the device has no adapter or Bluetooth is off.
            if (btAdapter == null || !btAdapter.IsEnabled) return null;

            // Searches only bonded devices, comparing the address by exact string. Returns null
            // when nothing matches.
            return btAdapter.BondedDevices.FirstOrDefault(d => d.Address == macAdress);
        }
    }
}
