// Stand-in for the Android host (Mono.Android): AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager,
// the synchronous send that RefineFilterActivity (002) uses.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace AndroidX.LocalBroadcastManager.Content
{
    public sealed partial class LocalBroadcastManager
    {
        /// <summary>
        /// Like SendBroadcast, but every matching receiver gets the intent at once on the caller's
        /// thread, before this returns (as Android's sendBroadcastSync).
        /// </summary>
        public void SendBroadcastSync(Intent intent)
        {
            List<Registration> matching;
            lock (_receivers)
                matching = _receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            foreach (var registration in matching)
            {
                if (!registration.Dead)
                    registration.Receiver.OnReceive(_appContext, intent);
            }
        }
    }
}
