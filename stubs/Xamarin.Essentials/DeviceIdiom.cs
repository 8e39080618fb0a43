// Stand-in for the Xamarin.Essentials package: DeviceIdiom, the kind of device (phone, tablet...).
namespace Xamarin.Essentials
{
    public readonly partial struct DeviceIdiom
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public override string ToString() => _name ?? string.Empty;
    }
}
