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
        private readonly List<Registration> _receivers = new List<Registration>();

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
                _receivers.Add(new Registration { Receiver = receiver, Filter = filter });
        }

        /// <summary>
        /// The receiver gets nothing more, not even broadcasts sent before but not yet delivered.
        /// </summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                foreach (var registration in _receivers.Where(r => r.Receiver == receiver))
                    registration.Dead = true;
                _receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        /// <summary>
        /// Every receiver whose filter has the intent's action gets it, later on the main thread (as
        /// Android posts it to the main looper); false when none matched.
        /// </summary>
        public bool SendBroadcast(Intent intent)
        {
            List<Registration> matching;
            lock (_receivers)
                matching = _receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            if (matching.Count == 0)
                return false;
            Android.App.Application.PostToMainThread(() =>
            {
                foreach (var registration in matching)
                {
                    if (!registration.Dead)
                        registration.Receiver.OnReceive(_appContext, intent);
                }
            }, 0);
            return true;
        }

        private sealed class Registration
        {
            public BroadcastReceiver Receiver;
            public IntentFilter Filter;
            public volatile bool Dead;
        }
    }
}
