// Stand-in for the Xamarin.Essentials package: DeviceType, a physical or a virtual device.
namespace Xamarin.Essentials
{
    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }
}
