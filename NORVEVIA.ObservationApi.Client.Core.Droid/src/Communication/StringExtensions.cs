/*
 * Treats null, empty and whitespace-only strings as missing.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    internal static class StringExtensions
    {
        public static bool IsMissing(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
