using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class SearchUtility
    {
        /// <summary>
        /// Uses regex to find next item in a string array, starting at the position after <param name="currentPosition"></param>.
        /// The rest of the search will happen without the bounds applied. I.e. going from last position to first.
        /// </summary>
        /// <returns>Index of the next</returns>
        public int FindNextStringWithMatch(string[] items, int currentPosition, string searchTerm)
        {
            // Returns -1 when the term is null or empty, the array is empty, or the position is
            // outside 0..Length-1, so -1 cannot be passed in to mean "start before the first
            // item". A null array throws here.
            if (string.IsNullOrEmpty(searchTerm) || !items.Any() || items.Count() <= currentPosition || currentPosition < 0)
            {
                return -1;
            }

            // (?i) makes the match case-insensitive. Escape makes the term match as literal text,
            // so "a.b" matches only a dot, not any character.
            var regex = new Regex($"(?i){Regex.Escape(searchTerm)}", RegexOptions.Compiled);

            // This searches after the current position, then wraps from the start up to and
            // including it. So the current item is returned only when it is the sole match.
            // Example with 5 items and position 3: indexes 4, then 0 to 3.
            var nextMatch = items.Skip(currentPosition + 1).FirstOrDefault(i => regex.IsMatch(i));
            if (nextMatch != null)
            {
                return Array.IndexOf(items, nextMatch, currentPosition + 1);
            }

            nextMatch = items.Take(currentPosition + 1).FirstOrDefault(i => regex.IsMatch(i));
            if (nextMatch != null)
            {
                return Array.IndexOf(items, nextMatch);
            }

            return -1;
        }

        /// <summary>
        /// Uses regex to find next item in a list of objects, starting at the position after <param name="currentPosition"></param>.
        /// The value to match from each item is fetched using <param name="getValueToMatchFromItemFunc"></param>.
        /// The rest of the search will happen without the bounds applied. I.e. going from last position to first.
        /// </summary>
        /// <returns>The item with a match.</returns>
        public T FindNextStringWithMatch<T>(List<T> items, T currentPosition, string searchTerm, Func<T, string[]> getValueToMatchFromItemFunc)
        {
            if (string.IsNullOrEmpty(searchTerm) || !items.Any() || currentPosition == null)
            {
                return default;
            }

            var regex = new Regex($"(?i){Regex.Escape(searchTerm)}", RegexOptions.Compiled);
            // A current item not in the list gives -1, so the first pass covers the whole list and
            // Take(0) adds nothing.
            var currentPositionIndex = items.IndexOf(currentPosition);

            // An item matches when any of the strings returned for it matches.
            var nextMatch = items.Skip(currentPositionIndex + 1).FirstOrDefault(x => getValueToMatchFromItemFunc(x).Any(regex.IsMatch));
            if (nextMatch != null)
            {
                return nextMatch;
            }

            // Returns default when nothing matches.
            nextMatch = items.Take(currentPositionIndex + 1).FirstOrDefault(x => getValueToMatchFromItemFunc(x).Any(regex.IsMatch));
            return nextMatch;
        }
    }
}
