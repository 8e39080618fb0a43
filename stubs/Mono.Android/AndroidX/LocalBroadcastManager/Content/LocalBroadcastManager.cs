// Stand-in for the Android host (Mono.Android): AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager, broadcasts within the app.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace AndroidX.LocalBroadcastManager.Content
{
    [Register("androidx/localbroadcastmanager/content/LocalBroadcastManager", DoNotGenerateAcw = true)]
    public sealed partial class LocalBroadcastManager : Java.Lang.Object
    {
        private static readonly object _lock = new object();
        private static LocalBroadcastManager _instance;

        private readonly Context _appContext;
        private readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> _receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        private LocalBroadcastManager(Context appContext)
        {
            _appContext = appContext;
        }

        /// <summary>
        /// One manager per process, bound to the application context.
        /// </summary>
        public static LocalBroadcastManager GetInstance(Context context)
        {
            lock (_lock)
                return _instance ?? (_instance = new LocalBroadcastManager(context.ApplicationContext ?? context));
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
                _receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
                _receivers.RemoveAll(r => r.Key == receiver);
        }

        /// <summary>
        /// Every receiver whose filter has the intent's action gets it, at once on the caller's
        /// thread (the host's main thread comes later); false when none matched.
        /// </summary>
        public bool SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (_receivers)
                matching = _receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            foreach (var receiver in matching)
                receiver.OnReceive(_appContext, intent);
            return matching.Count > 0;
        }
    }
}
