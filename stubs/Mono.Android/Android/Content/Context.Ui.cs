// Stand-in for the Android host (Mono.Android): Android.Content.Context, the members the UI library (002) uses:
// system services, resources, package/content access, starting activities and services, receivers, preferences.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string VibratorService = "vibrator";
        public const string WindowService = "window";

        /// <summary>The package name of the app (the host may set it from the manifest).</summary>
        public static string StandInPackageName { get; set; } = "com.observationapi.client";

        private static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();
        private static Resources appResources;

        /// <summary>The app's resources (one instance for every context of the app).</summary>
        public virtual Resources Resources
        {
            get { return appResources ?? (appResources = new Resources(Resources.System.Configuration, Resources.System.DisplayMetrics)); }
        }

        public virtual string PackageName => StandInPackageName;

        public virtual PackageManager PackageManager => new PackageManager(this);

        public virtual ContentResolver ContentResolver => new ContentResolver(this);

        public virtual Resources.Theme Theme => new Resources.Theme();

        public virtual Looper MainLooper => Looper.MainLooper;

        public virtual Java.IO.File FilesDir => Dir("files");

        public virtual Java.IO.File CacheDir => Dir("cache");

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return Dir(type == null ? Path.Combine("sdcard", "files") : Path.Combine("sdcard", "files", type));
        }

        public virtual Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            return Dir("app_" + name);
        }

        private static Java.IO.File Dir(string relative)
        {
            var path = Path.Combine(Application.DataDirectory, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>A system service: the host may register its own with SetSystemService; the stand-in
        /// location manager, input method manager and window manager are made on first use.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (SystemServices)
            {
                if (name != null && SystemServices.TryGetValue(name, out var service))
                {
                    return service;
                }

                Java.Lang.Object created = null;
                switch (name)
                {
                    case LocationService:
                        created = new Android.Locations.LocationManager();
                        break;
                    case InputMethodService:
                        created = Android.Views.InputMethods.InputMethodManager.Instance;
                        break;
                    case WindowService:
                        created = new Android.Views.WindowManager();
                        break;
                    case LayoutInflaterService:
                        return Android.Views.LayoutInflater.From(this);
                }

                if (created != null)
                {
                    SystemServices[name] = created;
                }

                // Any name not registered and not handled above gives null here, while Android
                // returns a manager for alarm, audio, notification and the other listed services.
                return created;
            }
        }

        /// <summary>Registers the object GetSystemService(name) returns (host/tests).</summary>
        public static void SetSystemService(string name, Java.Lang.Object service)
        {
            lock (SystemServices)
            {
                SystemServices[name] = service;
            }
        }

        /// <summary>The theme resource set with SetTheme (0 for the manifest's).</summary>
        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        public virtual string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public virtual string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public virtual void StartActivity(Intent intent)
        {
            Application.Host.StartActivity(this, intent, -1, null);
        }

        public virtual void StartActivity(Intent intent, Bundle options)
        {
            Application.Host.StartActivity(this, intent, -1, options);
        }

        public virtual void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Application.Host.StartService(this, service);
        }

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            return Application.Host.BindService(this, service, conn, flags);
        }

        public virtual void UnbindService(IServiceConnection conn)
        {
            Application.Host.UnbindService(this, conn);
        }

        /// <summary>Global broadcasts stay inside the app on the stand-in device: they go through the same receivers
        /// as registered here.</summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            GlobalBroadcasts.Register(receiver, filter);
            // This is always null because sticky broadcasts are not kept here, while Android
            // returns the last sticky intent that matches the filter.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // An unknown receiver is ignored here, while Android throws IllegalArgumentException.
            GlobalBroadcasts.Unregister(receiver);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            GlobalBroadcasts.Send(this, intent);
        }

        /// <summary>
        /// The body is empty, so no grant is recorded, while Android gives the other package access
        /// to the URI.
        /// </summary>
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        public virtual void RevokeUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferencesFile.Get(name);
        }

        private static class GlobalBroadcasts
        {
            private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> Receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

            public static void Register(BroadcastReceiver receiver, IntentFilter filter)
            {
                lock (Receivers)
                {
                    Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
                }
            }

            public static void Unregister(BroadcastReceiver receiver)
            {
                lock (Receivers)
                {
                    Receivers.RemoveAll(r => ReferenceEquals(r.Key, receiver));
                }
            }

            public static void Send(Context context, Intent intent)
            {
                List<BroadcastReceiver> matching = new List<BroadcastReceiver>();
                lock (Receivers)
                {
                    foreach (var r in Receivers)
                    {
                        // Only the action is compared here, while Android's filter matching also
                        // checks categories, data and type.
                        if (r.Value == null || r.Value.HasAction(intent?.Action))
                        {
                            matching.Add(r.Key);
                        }
                    }
                }

                foreach (var receiver in matching)
                {
                    var rec = receiver;
                    Application.PostToMainThread(() => rec.OnReceive(context, intent), 0);
                }
            }
        }
    }
}
