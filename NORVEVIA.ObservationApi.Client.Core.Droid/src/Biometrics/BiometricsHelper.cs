/*
 * Detects whether the device offers biometric login through the fingerprint plugin and turns the
 * result into login prompt text. GetAuthenticationtype first checks availability through
 * HasBiometrics and only then asks the plugin for the concrete type, reducing anything other than
 * fingerprint or face to None. UseBiometricsMessage maps that type to the text shown to the user.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace NORVEVIA.ObservationApi.Client.Core.Biometrics
{
    public class BiometricsHelper
    {
        public static async Task<bool> HasBiometrics()
        {
            // Passing false asks the plugin about availability without allowing an alternative
            // authentication method.
            return await CrossFingerprint.Current.IsAvailableAsync(false);
        }

        public static string UseBiometricsMessage(AuthenticationType authenticationType)
        {
            switch (authenticationType)
            {
                case AuthenticationType.Fingerprint:
                    return "Use Fingerprint to login to the app";
                case AuthenticationType.Face:
                    return "Use Face Id to login to the app";
            }

            // Any other type, including None, yields an empty string, so callers should check for
            // empty before showing it.
            return string.Empty;
        }

        /// <summary>
        /// if has biometrics, get AuthenticationType
        /// </summary>
        public static async Task<AuthenticationType> GetAuthenticationtype() 
        {
            bool hasBiometrics = await HasBiometrics();

            if (!hasBiometrics)
            {
                return AuthenticationType.None;
            }

            AuthenticationType authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();

            switch (authenticationType)
            {
                case AuthenticationType.Fingerprint:
                    Trace.WriteLine("Biometrics Fingerprint Id available");
                    return AuthenticationType.Fingerprint;

                case AuthenticationType.Face:
                    Trace.WriteLine("Biometrics Face Id available");
                    return AuthenticationType.Face;

                // Every other plugin result is reported as None, so callers only ever see None,
                // Fingerprint or Face.
                default:
                    Trace.WriteLine("NO Biometrics available");
                    return AuthenticationType.None;
            }
        }
    }
}
