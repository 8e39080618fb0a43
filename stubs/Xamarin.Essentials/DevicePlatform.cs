// Stand-in for the Xamarin.Essentials package: DevicePlatform, names the operating system.
namespace Xamarin.Essentials
{
    public readonly partial struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        /// <summary>
        /// Only Android and iOS exist in this stub; Xamarin.Essentials also defines Unknown, UWP,
        /// macOS, tvOS, watchOS and Tizen, and DevicePlatform.Create for any other name.
        /// </summary>
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left._name == right._name;

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left._name != right._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && other._name == _name;

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;
    }
}
