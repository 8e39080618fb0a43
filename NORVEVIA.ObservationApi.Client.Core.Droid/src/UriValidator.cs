/*
 * Throws an ApplicationException unless a string is an absolute URI whose scheme is in the
 * supported list. The static Validate uses a fresh base instance, so only http and https pass
 * there.
 */
using System;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class UriValidator
    {
        public static void Validate(string uriString)
        {
            new UriValidator().ValidateUri(uriString);
        }

        private void ValidateUri(string uriString)
        {
            // Requiring an absolute URI makes relative input such as "api/v1" fail here.
            if (!Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri))
            {
                throw new ApplicationException("Invalid endpoint address.");
            }
            if (!GetSupportedUriSchemes().Contains(uri.Scheme))
            {
                throw new ApplicationException($"Invalid uri scheme: '{uri.Scheme}'");
            }
        }

        protected virtual string[] GetSupportedUriSchemes()
        {
            return new string[] { Uri.UriSchemeHttp, Uri.UriSchemeHttps };
        }
    }
}
