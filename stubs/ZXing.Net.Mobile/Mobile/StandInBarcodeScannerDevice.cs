// Stand-in for the ZXing.Net.Mobile package: the camera barcode scanner of the stand-in device (not a ZXing type).
// The host or a test queues codes with Enqueue; each MobileBarcodeScanner.Scan takes the next one, or gives null
// (a cancelled scan) when none is queued. ScanRequested tells the host that a scan screen would be open now.
using System;
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public static class StandInBarcodeScannerDevice
    {
        private static readonly Queue<string> Codes = new Queue<string>();

        /// <summary>Raised when the app opens the scanner (before a code is taken).</summary>
        public static event EventHandler ScanRequested;

        /// <summary>How many scans the app started.</summary>
        public static int ScanCount { get; private set; }

        public static void Enqueue(string code)
        {
            lock (Codes)
            {
                Codes.Enqueue(code);
            }
        }

        public static void Clear()
        {
            lock (Codes)
            {
                Codes.Clear();
            }
        }

        public static int Pending
        {
            get { lock (Codes) { return Codes.Count; } }
        }

        internal static string Next()
        {
            ScanRequested?.Invoke(null, EventArgs.Empty);
            lock (Codes)
            {
                ScanCount++;
                return Codes.Count > 0 ? Codes.Dequeue() : null;
            }
        }
    }
}
