// Stand-in for the ZXing.Net.Mobile package: ZXing.Net.Mobile.Android.PermissionsHandler (the UI library imports the
// namespace). Every permission is granted on the stand-in device.
using Android.Content.PM;

namespace ZXing.Net.Mobile.Android
{
    public static partial class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
