// Stand-in for the Android host (Mono.Android): Android.Views.InputMethods.InputMethodManager, the soft keyboard:
// keeps whether it is shown and for which view.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
    public sealed partial class InputMethodManager : Java.Lang.Object
    {
        /// <summary>The one keyboard of the stand-in device (what GetSystemService(InputMethodService) returns).</summary>
        public static InputMethodManager Instance { get; } = new InputMethodManager();

        public InputMethodManager()
        {
        }

        /// <summary>Whether the soft keyboard is shown.</summary>
        public bool IsSoftInputShown { get; private set; }

        /// <summary>The view the keyboard was last shown for.</summary>
        public View ServedView { get; private set; }

        public event EventHandler SoftInputChanged;

        public bool IsActive => IsSoftInputShown;

        public bool IsActiveFor(View view) => IsSoftInputShown && ReferenceEquals(view, ServedView);

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (view == null)
            {
                return false;
            }

            ServedView = view;
            IsSoftInputShown = true;
            SoftInputChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool ShowSoftInput(View view, int flags) => ShowSoftInput(view, (ShowFlags)flags);

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            bool wasShown = IsSoftInputShown;
            IsSoftInputShown = false;
            ServedView = null;
            if (wasShown)
            {
                SoftInputChanged?.Invoke(this, EventArgs.Empty);
            }

            return wasShown;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            IsSoftInputShown = !IsSoftInputShown;
            SoftInputChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
