// Stand-in for the Android device (not an Android type): the system's part of running an app (the IHost of the
// framework stand-in). It starts the [Application] class and the MainLauncher activity, keeps the activity stack and
// runs each activity's lifecycle on the one main thread, delivers results and new intents, answers intents meant for
// other apps (camera, browser, share/e-mail) and creates options menus. Input comes from Screen (the finger).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using ReactiveUI;

namespace AndroidHost
{
    public sealed partial class Device : InlineHost, IDisposable
    {
        private readonly object _gate = new object();
        private readonly List<Activity> _stack = new List<Activity>();
        private readonly ConditionalWeakTable<Activity, Menu> _menus = new ConditionalWeakTable<Activity, Menu>();
        private readonly List<Intent> _outside = new List<Intent>();

        private Device(Assembly app)
        {
            App = app;
            Main = new MainLoop();
            Screen = new Screen(this);
        }

        /// <summary>The device started last (the console and tests drive it).</summary>
        public static Device Current { get; private set; }

        public Assembly App { get; }

        public MainLoop Main { get; }

        /// <summary>The finger and the eyes: find views, type, click, read.</summary>
        public Screen Screen { get; }

        public Application Application { get; private set; }

        /// <summary>The activity stack, bottom first.</summary>
        public IReadOnlyList<Activity> Activities
        {
            get { lock (_gate) { return _stack.ToArray(); } }
        }

        public Activity Top
        {
            get { lock (_gate) { return _stack.LastOrDefault(); } }
        }

        /// <summary>Intents handed to other apps (share, e-mail, a browser page that did not come back...), oldest first.</summary>
        public IReadOnlyList<Intent> OutsideIntents
        {
            get { lock (_gate) { return _outside.ToArray(); } }
        }

        /// <summary>Starts the app: its data folder (created if missing), the Application class, the launcher activity;
        /// returns once the main thread is idle.</summary>
        public static Device Start(Assembly app, string dataDirectory = null)
        {
            Current?.Dispose();
            AppResources.Register(app);
            XmlInflater.Install();
            var device = new Device(app);
            Current = device;
            if (dataDirectory != null)
            {
                Android.App.Application.DataDirectory = dataDirectory;
            }

            // On the device the app's personal folder (Environment.SpecialFolder.Personal) is its files folder;
            // .NET on Linux takes that folder from XDG_DOCUMENTS_DIR.
            var files = System.IO.Path.Combine(Android.App.Application.DataDirectory, "files");
            System.IO.Directory.CreateDirectory(files);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            Xamarin.Essentials.FileSystem.AppDataDirectory = files;
            lock (Android.Widget.Toast.Shown)
            {
                Android.Widget.Toast.Shown.Clear();
            }

            Android.App.Application.Host = device;
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(device.Main);
            device.InstallDevices();
            device.Main.Invoke(() =>
            {
                var appType = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
                    ?? throw new InvalidOperationException("No [Application] class in " + app.GetName().Name);
                device.Application = (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                device.Application.OnCreate();
                var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    ?? throw new InvalidOperationException("No MainLauncher activity in " + app.GetName().Name);
                var intent = new Intent(device.Application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
                device.Launch(launcher, intent, null, -1);
            });
            device.Main.WaitUntilIdle();
            return device;
        }

        /// <summary>Closes the app as the system does when it goes away: dialogs are dismissed, every activity is
        /// destroyed (top first).</summary>
        public void Dispose()
        {
            Main.Invoke(() =>
            {
                foreach (var dialog in Dialog.ShownDialogs)
                {
                    dialog.Dismiss();
                }

                // Every activity is paused if resumed, then stopped and destroyed, top first;
                // Android may end an app's process without running these callbacks.
                foreach (var activity in Activities.Reverse())
                {
                    lock (_gate)
                    {
                        _stack.Remove(activity);
                    }

                    if (activity.State == Activity.LifecycleState.Resumed)
                    {
                        activity.PerformPause();
                    }

                    Destroy(activity);
                }
            });
            Main.WaitUntilIdle();
            if (Current == this)
            {
                Current = null;
            }
        }

        public override void RunOnUiThread(Action action)
        {
            if (Main.IsCurrent)
            {
                action();
            }
            else
            {
                Main.Enqueue(action);
            }
        }

        public override void Post(Action action, long delayMillis)
        {
            Main.EnqueueDelayed(action, delayMillis);
        }

        public override void StartActivity(Context from, Intent intent, int requestCode, Bundle options)
        {
            base.StartActivity(from, intent, requestCode, options);
            var caller = from as Activity ?? (requestCode >= 0 ? Top : null);
            var type = ActivityType(intent);
            if (type != null)
            {
                Main.Enqueue(() => Launch(type, intent, caller, requestCode));
                return;
            }

            HandleOutside(intent, caller, requestCode);
        }

        public override void FinishActivity(Activity activity)
        {
            base.FinishActivity(activity);
            Main.Enqueue(() => Remove(activity));
        }

        public override bool NavigateUpTo(Activity activity, Intent upIntent)
        {
            var type = ActivityType(upIntent);
            var stack = Activities;
            // Only the activity itself is finished when no earlier instance of the up intent's
            // type is on the stack; when one is found, the activities above it are finished but
            // the up intent is not delivered to it, unlike Android's navigateUpTo, whose true
            // result means the up intent reached that activity.
            var index = Array.FindLastIndex(stack.ToArray(), a => a.GetType() == type && a != activity);
            if (index < 0)
            {
                activity.Finish();
                return false;
            }

            foreach (var above in stack.Skip(index + 1).Reverse())
            {
                above.Finish();
            }

            return true;
        }

        public override void InvalidateOptionsMenu(Activity activity)
        {
            Main.Enqueue(() => CreateOptionsMenu(activity));
        }

        /// <summary>The options menu the activity made (null when it wants none).</summary>
        public Menu OptionsMenu(Activity activity)
        {
            lock (_gate)
            {
                return activity != null && _menus.TryGetValue(activity, out var menu) ? menu : null;
            }
        }

        /// <summary>The activity class an intent names (explicitly, or through a matching intent filter); null for
        /// intents another app handles.</summary>
        public Type ActivityType(Intent intent)
        {
            if (intent == null)
            {
                return null;
            }

            if (intent.ComponentType != null)
            {
                return intent.ComponentType;
            }

            var types = App.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
            if (intent.Component != null)
            {
                var name = intent.Component.ClassName;
                return types.FirstOrDefault(t => t.FullName == name || t.GetCustomAttribute<ActivityAttribute>()?.Name == name);
            }

            var scheme = intent.Data?.Scheme;
            if (intent.Action != Intent.ActionView || scheme == null)
            {
                return null;
            }

            // Only VIEW intents with a data scheme resolve through intent filters here, matched on
            // scheme and on host when the filter names any. Android's resolver also matches
            // categories, paths, MIME types and other actions.
            return types.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionView)
                && FilterValues(f, "DataScheme").Contains(scheme, StringComparer.OrdinalIgnoreCase)
                && (FilterValues(f, "DataHost").Length == 0 || FilterValues(f, "DataHost").Contains(intent.Data.Host, StringComparer.OrdinalIgnoreCase))));
        }

        private static string[] FilterValues(IntentFilterAttribute filter, string name)
        {
            var one = filter.GetType().GetProperty(name)?.GetValue(filter) as string;
            var many = filter.GetType().GetProperty(name + "s")?.GetValue(filter) as string[];
            return (many ?? Array.Empty<string>()).Concat(one == null ? Array.Empty<string>() : new[] { one }).ToArray();
        }

        /// <summary>Opens an app link (what a tap on it in another app does).</summary>
        public void Open(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)).AddFlags(ActivityFlags.NewTask);
            StartActivity(Application, intent, -1, null);
        }

        private void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var mode = attribute?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
            var top = Top;
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || mode == Android.Content.PM.LaunchMode.SingleTop;
            var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                foreach (var activity in Activities.Reverse())
                {
                    activity.Finish();
                    Remove(activity);
                }

                top = null;
            }
            else if (existing != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || mode == Android.Content.PM.LaunchMode.SingleTask || mode == Android.Content.PM.LaunchMode.SingleInstance))
            {
                foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                {
                    above.Finish();
                    Remove(above);
                }

                if (singleTop || mode != Android.Content.PM.LaunchMode.Multiple)
                {
                    DeliverNewIntent(existing, intent);
                    return;
                }

                existing.Finish();
                Remove(existing);
                top = Top;
            }
            else if (singleTop && top != null && top.GetType() == type)
            {
                DeliverNewIntent(top, intent);
                return;
            }

            if (top != null && top.State == Activity.LifecycleState.Resumed)
            {
                top.PerformPause();
            }

            // The activity is created through its non-public parameterless constructor, not the
            // (IntPtr, JniHandleOwnership) one used for the Application.
            var created = (Activity)Activator.CreateInstance(type, true);
            created.Intent = intent;
            created.StartRequestCode = requestCode;
            created.CallingActivity = requestCode >= 0 ? caller : null;
            lock (_gate)
            {
                _stack.Add(created);
            }

            created.PerformCreate(null);
            if (!created.IsFinishing)
            {
                created.PerformStart();
            }

            if (!created.IsFinishing)
            {
                created.PerformResume();
                // The options menu is built right after each resume and again on every
                // InvalidateOptionsMenu. A false result from the activity stores null, which
                // OptionsMenu returns.
                CreateOptionsMenu(created);
            }

            if (top != null && _stack.Contains(top) && top.State == Activity.LifecycleState.Paused)
            {
                top.PerformStop();
                if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    top.Finish();
                }
            }
        }

        private void DeliverNewIntent(Activity activity, Intent intent)
        {
            var resumed = activity.State == Activity.LifecycleState.Resumed;
            if (resumed)
            {
                activity.PerformPause();
            }

            activity.PerformNewIntent(intent);
            Resume(activity);
        }

        private void Resume(Activity activity)
        {
            if (activity.State == Activity.LifecycleState.Stopped || activity.State == Activity.LifecycleState.Created)
            {
                activity.PerformStart();
            }

            if (activity.State != Activity.LifecycleState.Resumed && !activity.IsFinishing)
            {
                activity.PerformResume();
            }
        }

        /// <summary>A finished activity leaves the stack: paused, its caller gets its result and comes back, then it
        /// stops and is destroyed.</summary>
        private void Remove(Activity activity)
        {
            bool wasTop;
            lock (_gate)
            {
                if (!_stack.Contains(activity))
                {
                    return;
                }

                wasTop = _stack.LastOrDefault() == activity;
                _stack.Remove(activity);
            }

            if (activity.State == Activity.LifecycleState.Resumed)
            {
                activity.PerformPause();
            }

            var caller = activity.CallingActivity;
            if (caller != null && activity.StartRequestCode >= 0 && Activities.Contains(caller))
            {
                caller.PerformActivityResult(activity.StartRequestCode, activity.ResultCode, activity.ResultData);
            }

            var top = Top;
            if (wasTop && top != null)
            {
                Resume(top);
            }

            Destroy(activity);
        }

        private static void Destroy(Activity activity)
        {
            if (activity.State == Activity.LifecycleState.Started || activity.State == Activity.LifecycleState.Paused)
            {
                activity.PerformStop();
            }

            if (activity.State != Activity.LifecycleState.Destroyed && activity.State != Activity.LifecycleState.Initialized)
            {
                activity.PerformDestroy();
            }
        }

        private void CreateOptionsMenu(Activity activity)
        {
            if (activity.IsFinishing || activity.IsDestroyed)
            {
                return;
            }

            var menu = new Menu(activity);
            var show = activity.PerformCreateOptionsMenu(menu);
            lock (_gate)
            {
                _menus.AddOrUpdate(activity, show ? menu : null);
            }
        }

        /// <summary>The back key: an open popup menu takes it first (dismissed), then the top dialog, then the top
        /// activity's action mode (finished, and the activity stays), else the top activity; as after every input, it
        /// waits until the app is idle again.</summary>
        public void Back()
        {
            Main.Invoke(() =>
            {
                var popup = AndroidX.AppCompat.Widget.PopupMenu.Shown.LastOrDefault();
                if (popup != null)
                {
                    popup.Dismiss();
                    return;
                }

                var dialog = Dialog.TopDialog;
                if (dialog != null)
                {
                    dialog.PerformBack();
                    return;
                }

                var mode = Screen.ActionMode;
                if (mode != null && mode.Context == Top)
                {
                    mode.Finish();
                    return;
                }

                Top?.PerformBackPressed();
            });
            Main.WaitUntilIdle();
        }

        private void Record(Intent intent)
        {
            lock (_gate)
            {
                _outside.Add(intent);
            }
        }
    }
}
