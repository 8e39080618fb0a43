// Stand-in for the Android device (not an Android type): what other apps and the hardware do for the app. The camera
// app writes a small blank JPEG to the file it is handed; the browser follows a page over HTTP until it redirects to
// an address another app (this one) handles, which then gets it as an app link; the mail app (MailApp) takes a send
// intent, and StartActivity throws ActivityNotFoundException for one when the phone has no mail app. Every intent
// handed out is recorded (a picker is left with back: result Canceled). GPS, Bluetooth, the barcode scanner and the
// built-in scanner are set from outside.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AndroidHost
{
    public sealed partial class Device
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        /// <summary>An 8x8 grey baseline JPEG: one DC-only block (quantisation 1, one-code Huffman tables).</summary>
        public static readonly byte[] BlankJpeg = BuildBlankJpeg();

        private readonly CookieContainer _browserCookies = new CookieContainer();

        /// <summary>The mail app on the phone; null when it has none.</summary>
        public MailApp MailApp { get; set; } = new MailApp();

        /// <summary>The last page the browser stayed on (an address that did not redirect back to the app), or null.</summary>
        public string BrowserPage { get; private set; }

        /// <summary>The GPS fix the device reports from now on.</summary>
        public void SetLocation(double latitude, double longitude)
        {
            Android.Locations.LocationManager.SetStandInLocation(latitude, longitude);
        }

        /// <summary>The next code the camera barcode scanner reads when the app scans.</summary>
        public void Scan(string code)
        {
            ZXing.Mobile.StandInBarcodeScannerDevice.Enqueue(code);
        }

        /// <summary>The intent action the phone's built-in scanner broadcasts its reads with, as set on the scanner.</summary>
        public const string BuiltInScannerAction = "stand-in.scanner.BARCODE";

        /// <summary>The extra of that broadcast that holds the code read.</summary>
        public const string BuiltInScannerExtra = "barcode";

        /// <summary>The phone's built-in scanner reads a code: it broadcasts it to whichever app listens.</summary>
        public void BuiltInScan(string code)
        {
            Main.Invoke(() => Application.SendBroadcast(new Intent(BuiltInScannerAction).PutExtra(BuiltInScannerExtra, code)));
        }

        /// <summary>Pairs a stand-in Bluetooth scanner with the phone (it is switched on, in range).</summary>
        public void AddBluetoothDevice(string name, string address)
        {
            BluetoothComponent.AddDevice(name, address);
        }

        /// <summary>A line the connected Bluetooth scanner sends (followed by the end-of-line text the app expects).</summary>
        public void BluetoothLine(string line)
        {
            if (!BluetoothComponent.SendLine(line))
            {
                throw new InvalidOperationException("No Bluetooth scanner is connected.");
            }
        }

        /// <summary>The Bluetooth scanner with the address goes out of range: its connection is lost.</summary>
        public void SwitchOffBluetoothDevice(string address)
        {
            BluetoothComponent.SwitchOff(address);
        }

        /// <summary>A new app process: the Java side of the Bluetooth component, no connections from before.</summary>
        private void InstallDevices()
        {
            BluetoothComponent.Install();
            BluetoothComponent.CloseAll();
        }

        private void HandleOutside(Intent intent, Activity caller, int requestCode)
        {
            if (intent.Action == Intent.ActionSend && MailApp == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
            }

            Record(intent);
            var target = intent.Action == Intent.ActionChooser ? intent.GetExtra(Intent.ExtraIntent) as Intent ?? intent : intent;
            if (target.Action == ActionImageCapture)
            {
                var output = target.GetExtra("output") as Android.Net.Uri;
                var path = output?.LocalPath ?? output?.Path;
                if (path != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, BlankJpeg);
                }

                DeliverResult(caller, requestCode, path != null ? Result.Ok : Result.Canceled);
                return;
            }

            if (target.Action == Intent.ActionSend && MailApp != null)
            {
                MailApp.Compose(target);
                return;
            }

            var scheme = target.Data?.Scheme;
            if (target.Action == Intent.ActionView && (scheme == "http" || scheme == "https"))
            {
                Browse(target.Data.ToString());
                return;
            }

            DeliverResult(caller, requestCode, Result.Canceled);
        }

        private void DeliverResult(Activity caller, int requestCode, Result result)
        {
            if (caller != null && requestCode >= 0)
            {
                Main.Enqueue(() => caller.PerformActivityResult(requestCode, result, null));
            }
        }

        /// <summary>The browser: follows redirects until one leads to an address an activity of the app handles.</summary>
        private void Browse(string url)
        {
            Main.OperationStarted();
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = _browserCookies }))
                    {
                        var address = new Uri(url);
                        for (var hops = 0; hops < 20; hops++)
                        {
                            using (var response = await client.GetAsync(address).ConfigureAwait(false))
                            {
                                var location = response.Headers.Location;
                                if ((int)response.StatusCode / 100 != 3 || location == null)
                                {
                                    BrowserPage = address.ToString();
                                    return;
                                }

                                address = location.IsAbsoluteUri ? location : new Uri(address, location);
                                if (address.Scheme != "http" && address.Scheme != "https")
                                {
                                    var link = new Intent(Intent.ActionView, Android.Net.Uri.Parse(address.OriginalString)).AddFlags(ActivityFlags.NewTask);
                                    if (ActivityType(link) == null)
                                    {
                                        Record(link);
                                        return;
                                    }

                                    StartActivity(Application, link, -1, null);
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (HttpRequestException)
                {
                    BrowserPage = url;
                }
                finally
                {
                    Main.OperationCompleted();
                }
            });
        }

        private static byte[] BuildBlankJpeg()
        {
            var bytes = new System.Collections.Generic.List<byte> { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x43, 0x00 };
            bytes.AddRange(Enumerable.Repeat((byte)1, 64));
            bytes.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08, 0x01, 0x01, 0x11, 0x00 });
            foreach (var tableClass in new byte[] { 0x00, 0x10 })
            {
                bytes.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, tableClass, 0x01 });
                bytes.AddRange(new byte[15]);
                bytes.Add(0x00);
            }

            bytes.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00, 0x3F, 0xFF, 0xD9 });
            return bytes.ToArray();
        }
    }
}
