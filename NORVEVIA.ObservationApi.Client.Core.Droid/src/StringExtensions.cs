/*
 * Upper-cases only the first character using the given culture, or the invariant culture if none
 * is given. Null or empty input is returned unchanged.
 */
using System.Globalization;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input, CultureInfo cultureInfo = null)
        {
            if (string.IsNullOrEmpty(input)) return input;

            cultureInfo = cultureInfo ?? CultureInfo.InvariantCulture;

            var char_array = input.ToCharArray();
            char_array[0] = char.ToUpper(char_array[0], cultureInfo);
            return new string(char_array);
        }
    }
}
