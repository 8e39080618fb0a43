// Stand-in for the Android host (Material Components): Google.Android.Material.Snackbar.Snackbar, a short message at
// the bottom of the screen with an optional action button. Show() records it in Shown (the host
// reads it and can press its action with PerformAction()); Dismiss() removes it.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace Google.Android.Material.Snackbar
{
    public partial class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private static readonly List<Snackbar> shown = new List<Snackbar>();
        private static readonly List<Snackbar> history = new List<Snackbar>();
        private Action<View> action;

        private Snackbar(View view, string text, int duration)
        {
            View = view;
            Text = text;
            Duration = duration;
        }

        /// <summary>Snackbars showing now (the host reads them).</summary>
        public static IReadOnlyList<Snackbar> Shown
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        /// <summary>Every snackbar shown so far, oldest first.</summary>
        public static IReadOnlyList<Snackbar> History
        {
            get
            {
                lock (shown)
                {
                    return history.ToArray();
                }
            }
        }

        /// <summary>Raised when any snackbar is shown.</summary>
        public static event EventHandler SnackbarShown;

        /// <summary>The view the snackbar was made for.</summary>
        public View View { get; }

        public virtual string Text { get; private set; }

        public virtual int Duration { get; set; }

        public virtual string ActionText { get; private set; }

        public virtual bool IsShown { get; private set; }

        public event EventHandler Dismissed;

        public static Snackbar Make(View view, string text, int duration)
        {
            if (view == null)
            {
                throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            }

            return new Snackbar(view, text, duration);
        }

        public static Snackbar Make(View view, int resId, int duration)
        {
            return Make(view, global::Android.Views.Menu.ResourceStringResolver(view?.Context, resId), duration);
        }

        public static Snackbar Make(View view, Java.Lang.ICharSequence text, int duration)
        {
            return Make(view, text?.ToString(), duration);
        }

        public virtual Snackbar SetText(string message)
        {
            Text = message;
            return this;
        }

        public virtual Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = string.IsNullOrEmpty(text) || clickHandler == null ? null : text;
            action = ActionText == null ? null : clickHandler;
            return this;
        }

        public virtual Snackbar SetAction(string text, View.IOnClickListener listener)
        {
            return SetAction(text, listener == null ? null : new Action<View>(listener.OnClick));
        }

        public virtual Snackbar SetDuration(int duration)
        {
            Duration = duration;
            return this;
        }

        /// <summary>
        /// Ignores the color, while the library applies it to the action button's text.
        /// </summary>
        public virtual Snackbar SetActionTextColor(global::Android.Graphics.Color color) => this;

        /// <summary>
        /// Unlike the library, nothing queues snackbars or dismisses them after Duration. Several
        /// can show at once, and each stays until Dismiss or PerformAction.
        /// </summary>
        public virtual void Show()
        {
            lock (shown)
            {
                if (IsShown)
                {
                    return;
                }

                IsShown = true;
                shown.Add(this);
                history.Add(this);
            }

            SnackbarShown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises Dismissed at once, while the library hides the snackbar with an animation and
        /// reports the dismissal afterwards.
        /// </summary>
        public virtual void Dismiss()
        {
            lock (shown)
            {
                if (!IsShown)
                {
                    return;
                }

                IsShown = false;
                shown.Remove(this);
            }

            Dismissed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A tap on the action button: runs its handler and dismisses the snackbar.</summary>
        public virtual bool PerformAction()
        {
            if (action == null)
            {
                return false;
            }

            action(View);
            Dismiss();
            return true;
        }

        /// <summary>Forgets all snackbars (for tests).</summary>
        public static void ClearAll()
        {
            lock (shown)
            {
                shown.Clear();
                history.Clear();
            }
        }

        public override string ToString() => "Snackbar \"" + Text + "\"" + (ActionText != null ? " [" + ActionText + "]" : string.Empty);
    }
}
