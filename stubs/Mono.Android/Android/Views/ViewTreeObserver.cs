// Stand-in for the Android host (Mono.Android): Android.Views.ViewTreeObserver: global-layout listeners of a view tree.
// The host calls DispatchOnGlobalLayout() after it (re)builds or lays out a tree.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public sealed partial class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> globalLayoutListeners = new List<IOnGlobalLayoutListener>();
        private readonly List<IOnPreDrawListener> preDrawListeners = new List<IOnPreDrawListener>();

        internal ViewTreeObserver(View view)
        {
            View = view;
        }

        /// <summary>The view whose observer this is.</summary>
        public View View { get; }

        /// <summary>
        /// Always true here; on Android an observer can die, after which IsAlive is false.
        /// </summary>
        public bool IsAlive => true;

        public event EventHandler GlobalLayout;

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            if (listener != null)
            {
                globalLayoutListeners.Add(listener);
            }
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim)
        {
            globalLayoutListeners.Remove(victim);
        }

        [Obsolete("Use RemoveOnGlobalLayoutListener")]
        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim)
        {
            RemoveOnGlobalLayoutListener(victim);
        }

        public void AddOnPreDrawListener(IOnPreDrawListener listener)
        {
            if (listener != null)
            {
                preDrawListeners.Add(listener);
            }
        }

        public void RemoveOnPreDrawListener(IOnPreDrawListener victim)
        {
            preDrawListeners.Remove(victim);
        }

        /// <summary>Number of global-layout listeners waiting (for the host).</summary>
        public int GlobalLayoutListenerCount => globalLayoutListeners.Count;

        public void DispatchOnGlobalLayout()
        {
            foreach (var l in globalLayoutListeners.ToArray())
            {
                l.OnGlobalLayout();
            }

            GlobalLayout?.Invoke(View, EventArgs.Empty);
        }

        public bool DispatchOnPreDraw()
        {
            bool cancel = false;
            foreach (var l in preDrawListeners.ToArray())
            {
                cancel |= !l.OnPreDraw();
            }

            return cancel;
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public interface IOnPreDrawListener
        {
            bool OnPreDraw();
        }
    }
}
