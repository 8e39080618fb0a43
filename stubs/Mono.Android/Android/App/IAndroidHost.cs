// Stand-in for the Android host (Mono.Android): the seam between the stand-in framework and the program that plays
// the device (stubs/AndroidHost, tests). Not an Android type. Application.Host holds the current one; by default an
// InlineHost, which runs main-thread work at once and only records what a device would do (activities started,
// dialogs shown, services bound...).
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public interface IAndroidHost
    {
        /// <summary>An activity (or fragment, through its activity) asks to start the activity the intent names.
        /// requestCode is -1 for StartActivity.</summary>
        void StartActivity(Context from, Intent intent, int requestCode, Bundle options);

        /// <summary>Activity.Finish was called (IsFinishing is already true).</summary>
        void FinishActivity(Activity activity);

        /// <summary>Activity.NavigateUpTo: finish activities back to the one the intent names; true when found.</summary>
        bool NavigateUpTo(Activity activity, Intent upIntent);

        /// <summary>The activity's content view was set or replaced.</summary>
        void ContentViewChanged(Activity activity);

        /// <summary>Activity.InvalidateOptionsMenu: the options menu should be created again.</summary>
        void InvalidateOptionsMenu(Activity activity);

        /// <summary>Run on the main thread: at once when called on it, else queued.</summary>
        void RunOnUiThread(Action action);

        /// <summary>Queue on the main thread after the delay (Handler.Post/PostDelayed).</summary>
        void Post(Action action, long delayMillis);

        /// <summary>A dialog was shown / dismissed (Dialog.ShownDialogs already updated).</summary>
        void DialogShown(Dialog dialog);

        void DialogDismissed(Dialog dialog);

        /// <summary>Context.BindService; true when the service exists.</summary>
        bool BindService(Context context, Intent service, IServiceConnection connection, Bind flags);

        void UnbindService(Context context, IServiceConnection connection);

        /// <summary>Context.StartService.</summary>
        ComponentName StartService(Context context, Intent service);
    }
}
