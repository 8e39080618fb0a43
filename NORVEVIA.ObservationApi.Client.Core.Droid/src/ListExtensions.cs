/*
 * Splits a list into consecutive batches of at most maxSize items, each one copied with GetRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class ListExtensions
    {
        public static List<List<T>> Split<T>(this List<T> source, int maxSize)
        {
            // E.g. 10 items with maxSize 4 give ceiling(2.5) = 3 batches of 4, 4 and 2. An empty
            // list gives no batches, and a maxSize of zero throws DivideByZeroException.
            int batchCountNeeded = (int)Math.Ceiling((decimal)source.Count / (decimal)maxSize);
            return new List<List<T>>(Enumerable
                    .Repeat<object>(null, batchCountNeeded)
                    .Select((@object, index) =>
                    {
                        int start = index * maxSize;
                        int count = Math.Min(maxSize, (source.Count - start));
                        return source.GetRange(start, count);
                    }));
        }
    }
}
