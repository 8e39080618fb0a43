// Stand-in for the ZXing.Net.Mobile package: ZXing.Mobile.MobileBarcodeScanningOptions.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public partial class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool? TryHarder { get; set; }

        public bool? AutoRotate { get; set; }

        public bool UseFrontCameraIfAvailable { get; set; }

        public int DelayBetweenAnalyzingFrames { get; set; } = 150;

        /// <summary>
        /// The stub's MobileBarcodeScanner.Scan ignores these options, so no setting here changes
        /// which code a scan returns, unlike ZXing.Net.Mobile; the stub also lacks several of the
        /// library's options.
        /// </summary>
        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }
}
