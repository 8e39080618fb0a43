// Stand-in for the Plugin.Fingerprint package: CrossFingerprint, the device's biometrics; the stand-in device has no sensor.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public partial class CrossFingerprint
    {
        private static readonly IFingerprint _current = new NoSensorFingerprint();

        public static IFingerprint Current => _current;

        /// <summary>
        /// Always reports no biometrics, whereas the plugin's own implementation asks the device's
        /// sensor.
        /// </summary>
        private sealed class NoSensorFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
            {
                return Task.FromResult(false);
            }

            public Task<AuthenticationType> GetAuthenticationTypeAsync()
            {
                return Task.FromResult(AuthenticationType.None);
            }
        }
    }
}
