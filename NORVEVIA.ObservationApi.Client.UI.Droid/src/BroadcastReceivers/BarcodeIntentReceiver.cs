using Android.Content;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.BroadcastReceivers
{
    /// <summary>
    /// Receives the broadcast a built-in barcode scanner sends and passes on the barcode read
    /// from the configured extra.
    /// </summary>
    public class BarcodeIntentReceiver : BroadcastReceiver
    {
        public delegate void OnBarcodeReceivedDelegate(string barcode);

        private readonly string _extraBarcodeName;

        public BarcodeIntentReceiver(string extraBarcodeName)
        {
            _extraBarcodeName = extraBarcodeName;
        }

        public event OnBarcodeReceivedDelegate OnBarcodeReceived;

        /// <summary>
        /// The action is already checked by the IntentFilter the receiver is registered with.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            var barcode = intent.GetStringExtra(_extraBarcodeName);
            OnBarcodeReceived?.Invoke(barcode);
        }
    }
}
