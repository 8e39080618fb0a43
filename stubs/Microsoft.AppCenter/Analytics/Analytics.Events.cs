// Stand-in for the Microsoft.AppCenter.Analytics package: Analytics.TrackEvent, records the events it is given.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public partial class Analytics
    {
        /// <summary>
        /// The events tracked, oldest first, each with its properties.
        /// </summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents =
                new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (TrackedEvents)
                TrackedEvents.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
        }
    }
}
