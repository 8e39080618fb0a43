// Stand-in for the Microsoft.AppCenter.Crashes package: Crashes, error reporting; records the errors it is given.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public partial class Crashes
    {
        /// <summary>
        /// The errors tracked, oldest first, each with its properties.
        /// </summary>
        public static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> TrackedErrors =
                new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (TrackedErrors)
                TrackedErrors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties));
        }
    }
}
