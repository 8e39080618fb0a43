// Stand-in for the ZXing.Net.Mobile package: ZXing.Mobile.MobileBarcodeScanner. Scan returns the next code queued on
// the stand-in device (StandInBarcodeScannerDevice), or null (cancelled) when none is queued.
using System;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public partial class MobileBarcodeScanner
    {
        public MobileBarcodeScanner()
        {
        }

        /// <summary>The application the scanner was initialised with (Initialize).</summary>
        public static Android.App.Application Application { get; private set; }

        public string TopText { get; set; }

        public string BottomText { get; set; }

        public string CancelButtonText { get; set; } = "Cancel";

        public bool UseCustomOverlay { get; set; }

        public bool IsTorchOn { get; private set; }

        [Obsolete("Use Xamarin.Essentials.Platform.Init instead")]
        public static void Initialize(Android.App.Application app)
        {
            Application = app;
        }

        public Task<Result> Scan()
        {
            return Scan(MobileBarcodeScanningOptions.Default);
        }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var code = StandInBarcodeScannerDevice.Next();
            return Task.FromResult(code == null ? null : new Result(code));
        }

        public void Cancel()
        {
        }

        public void Torch(bool on)
        {
            IsTorchOn = on;
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }
    }
}
