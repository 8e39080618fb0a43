// Stand-in for the Xamarin.Essentials package: DeviceInfo, what the device is; the stand-in host is a virtual Android tablet.
namespace Xamarin.Essentials
{
    public static partial class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceType DeviceType => DeviceType.Virtual;

        public static DeviceIdiom Idiom => DeviceIdiom.Tablet;
    }
}
