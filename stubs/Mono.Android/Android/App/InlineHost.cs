// Stand-in for the Android host (Mono.Android): InlineHost, the IAndroidHost in place until a real host is plugged in
// (Application.Host). Main-thread work runs at once (delayed posts on a timer), and what a device would do is
// recorded: started intents, finished activities. Bound services are created and connected inline.
// Not an Android type.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class InlineHost : IAndroidHost
    {
        private readonly object gate = new object();
        private readonly List<StartedActivity> started = new List<StartedActivity>();
        private readonly List<Activity> finished = new List<Activity>();
        private readonly Dictionary<IServiceConnection, Service> boundServices = new Dictionary<IServiceConnection, Service>();

        /// <summary>The activity starts asked for, in order.</summary>
        public IReadOnlyList<StartedActivity> StartedActivities
        {
            get { lock (gate) { return started.ToArray(); } }
        }

        public IReadOnlyList<Activity> FinishedActivities
        {
            get { lock (gate) { return finished.ToArray(); } }
        }

        public virtual void StartActivity(Context from, Intent intent, int requestCode, Bundle options)
        {
            lock (gate)
            {
                started.Add(new StartedActivity(from, intent, requestCode));
            }
        }

        public virtual void FinishActivity(Activity activity)
        {
            lock (gate)
            {
                finished.Add(activity);
            }
        }

        public virtual bool NavigateUpTo(Activity activity, Intent upIntent)
        {
            activity.Finish();
            return false;
        }

        public virtual void ContentViewChanged(Activity activity)
        {
        }

        public virtual void InvalidateOptionsMenu(Activity activity)
        {
        }

        public virtual void RunOnUiThread(Action action)
        {
            // Runs at once on the calling thread, even off the main thread, where Android would
            // queue it.
            action();
        }

        public virtual void Post(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
            {
                action();
                return;
            }

            // The delayed action runs on a thread-pool thread, not on the main thread as Android's
            // Handler.PostDelayed would.
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => action());
        }

        public virtual void DialogShown(Dialog dialog)
        {
        }

        public virtual void DialogDismissed(Dialog dialog)
        {
        }

        public virtual bool BindService(Context context, Intent service, IServiceConnection connection, Bind flags)
        {
            var type = service?.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type) || connection == null)
            {
                return false;
            }

            // The flags are ignored and each bind makes a new Service, whereas Android creates the
            // service only with Bind.AutoCreate and shares one running instance among its
            // connections.
            var instance = (Service)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Array.Empty<object>(), null);
            instance.PerformCreate();
            var binder = instance.OnBind(service);
            lock (gate)
            {
                boundServices[connection] = instance;
            }

            // As on Android, the connection hears of the binder later on the main thread, never inside
            // bindService, and not at all once it was unbound in between.
            Post(() =>
            {
                lock (gate)
                {
                    if (!boundServices.ContainsKey(connection))
                    {
                        return;
                    }
                }

                connection.OnServiceConnected(new ComponentName(context?.PackageName ?? "app", type.FullName), binder);
            }, 0);
            return true;
        }

        public virtual void UnbindService(Context context, IServiceConnection connection)
        {
            Service instance;
            lock (gate)
            {
                if (connection == null || !boundServices.TryGetValue(connection, out instance))
                {
                    return;
                }

                boundServices.Remove(connection);
            }

            // OnUnbind gets null here, whereas Android passes it the intent the service was bound
            // with.
            instance.OnUnbind(null);
            instance.PerformDestroy();
        }

        public virtual ComponentName StartService(Context context, Intent service)
        {
            // This only names the component: no Service is created or started, unlike Android.
            var type = service?.ComponentType;
            return type == null ? null : new ComponentName(context?.PackageName ?? "app", type.FullName);
        }

        public sealed class StartedActivity
        {
            public StartedActivity(Context from, Intent intent, int requestCode)
            {
                From = from;
                Intent = intent;
                RequestCode = requestCode;
            }

            public Context From { get; }

            public Intent Intent { get; }

            public int RequestCode { get; }
        }
    }
}
