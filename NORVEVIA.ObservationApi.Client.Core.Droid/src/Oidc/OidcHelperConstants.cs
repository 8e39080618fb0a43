/*
 * Holds four public string constants in the nested CallbackSchemes class. Because they are const,
 * callers compile the values in, so changing one means rebuilding every assembly that uses it.
 */
using System.Security.Cryptography;

namespace NORVEVIA.ObservationApi.Client.Core.Oidc
{
	public static class OidcHelperConstants
	{
		public static class CallbackSchemes
		{
			public const string MockApp = "observationapp";
			public const string Quaviren = "quavirenlogin";
			public const string Dalmelia = "ebridalogin";
			public const string CropsOnline = "cropsonlinelogin";
		}
	}
}
